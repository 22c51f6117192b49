// The app's back end: parse-server on the local PostgreSQL+PostGIS cluster, on 127.0.0.1 only.
const fs = require('fs');
const path = require('path');

// The log goes to standard output only (server/start keeps it in data/log/parse-server.log), and
// the files adapter keeps files in ./files of the current folder: server/data/files.
process.env.PARSE_SERVER_LOGS_FOLDER = 'null';
const dataDir = path.join(__dirname, 'data');
fs.mkdirSync(dataDir, { recursive: true });
process.chdir(dataDir);

const express = require('express');
const { ParseServer } = require('parse-server');
const FSFilesAdapter = require('@parse/fs-files-adapter');
const MailAdapter = require('../stubs/ParseMailAdapter');

const port = 1337;
const serverURL = 'http://127.0.0.1:' + port + '/parse';

async function main() {
    const server = new ParseServer({
        appId: process.env.PARSE_APP_ID || 'app',
        // Loopback only, so a fixed local key is fine; the app itself never sends it.
        masterKey: process.env.PARSE_MASTER_KEY || 'local-master-key',
        databaseURI: 'postgres://postgres@127.0.0.1:' + (process.env.PG_PORT || 5433) + '/parse',
        serverURL: serverURL,
        publicServerURL: serverURL,
        appName: 'App',
        allowClientClassCreation: true,
        allowCustomObjectId: true,
        filesAdapter: new FSFilesAdapter({ filesSubDirectory: '' }),
        fileUpload: { enableForPublic: true, enableForAnonymousUser: true, enableForAuthenticatedUser: true },
        emailAdapter: MailAdapter,
        // The app tells the user when no account has that e-mail (job A9), so say so.
        passwordPolicy: { resetPasswordSuccessOnInvalidEmail: false },
    });
    await server.start();
    const app = express();
    app.use('/parse', server.app);
    app.listen(port, '127.0.0.1', () => console.log('parse-server listening on ' + serverURL));
}

main().catch((e) => {
    console.error(e);
    process.exit(1);
});
