// Puts the rows and config params of seed.json on the local parse-server, with the master key.
// Run again at will: rows are created once and then updated in place.
const seed = require('./seed.json');

const url = 'http://127.0.0.1:1337/parse';
const headers = {
    'X-Parse-Application-Id': process.env.PARSE_APP_ID || 'app',
    'X-Parse-Master-Key': process.env.PARSE_MASTER_KEY || 'local-master-key',
    'Content-Type': 'application/json',
};

async function call(method, path, body) {
    const res = await fetch(url + path, { method, headers, body: body && JSON.stringify(body) });
    const json = await res.json();
    if (!res.ok && res.status !== 404) {
        throw new Error(method + ' ' + path + ': ' + JSON.stringify(json));
    }
    return res.ok ? json : null;
}

// A File field given as { name, base64 } is uploaded first; the row then names the stored file.
async function upload(file) {
    const res = await fetch(url + '/files/' + file.name, { method: 'POST', headers: Object.assign({}, headers, { 'Content-Type': 'image/png' }), body: Buffer.from(file.base64, 'base64') });
    return { __type: 'File', name: (await res.json()).name };
}

async function main() {
    await call('PUT', '/config', { params: seed.config });
    for (const row of seed.rows) {
        const body = Object.assign({}, row.fields, { ACL: row.acl || {} });
        for (const key in body) {
            if (body[key] && body[key].base64) body[key] = await upload(body[key]);
        }
        const path = '/classes/' + row.className;
        if (await call('GET', path + '/' + row.objectId)) {
            await call('PUT', path + '/' + row.objectId, body);
        } else {
            await call('POST', path, Object.assign({ objectId: row.objectId }, body));
        }
    }
    console.log('seeded ' + seed.rows.length + ' rows and ' + Object.keys(seed.config).length + ' config params');
}

main().catch((e) => {
    console.error(e.message);
    process.exit(1);
});
