// Stand-in for parse-server's e-mail adapter (a mail service such as Mailgun): each mail is kept
// as a JSON file {to, subject, text, link} in APP_MAIL_DIR (default server/data/mail/).
const fs = require('fs');
const path = require('path');

const mailDir = process.env.APP_MAIL_DIR || path.join(__dirname, '..', '..', 'server', 'data', 'mail');

function keep(mail) {
    fs.mkdirSync(mailDir, { recursive: true });
    const name = new Date().toISOString().replace(/[:.]/g, '-') + '-' + process.hrtime.bigint() + '.json';
    fs.writeFileSync(path.join(mailDir, name), JSON.stringify(mail, null, 2));
    return Promise.resolve();
}

function userMail(kind, { link, appName, user }) {
    const to = user.get('email') || user.get('username');
    return keep({
        to: to,
        subject: kind + ' for ' + appName,
        text: 'Hi,\n\nFollow this link for the ' + kind.toLowerCase() + ' of your ' + appName + ' account ' + to + ':\n' + link + '\n',
        link: link,
    });
}

module.exports = {
    sendMail: ({ to, subject, text }) => keep({ to, subject, text, link: null }),
    sendPasswordResetEmail: (options) => userMail('Password reset', options),
    sendVerificationEmail: (options) => userMail('E-mail verification', options),
};
