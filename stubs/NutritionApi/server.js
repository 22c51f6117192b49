// Stands in for the Nutritionix nutrition database API (api.nutritionix.com, v1_1) that the app
// asks for foods by name and by barcode. Settings.HostMap sends that host here. Routes:
//   GET /v1_1/search/{query}?results=START:END&fields=a,b,...  words of the query all found in
//       the item or brand name; answers { total_hits, max_score, hits: [{ _id, _score, fields }] }
//   GET /v1_1/item?upc=CODE  one food record (UPC-A or its EAN-13 form); an unknown code
//       answers 404 with a JSON error body.
// Foods come from foods.json next to this file. No dependencies; listens on 127.0.0.1 and the
// port in NUTRITION_API_PORT (default 1338).
'use strict';
const http = require('http');
const path = require('path');
const fs = require('fs');

const foods = JSON.parse(fs.readFileSync(path.join(__dirname, 'foods.json'), 'utf8'));
const port = Number(process.env.NUTRITION_API_PORT || 1338);

function send(res, status, body) {
    const text = JSON.stringify(body);
    res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8', 'Content-Length': Buffer.byteLength(text) });
    res.end(text);
}

function notFound(res) {
    send(res, 404, { status: 404, errors: [{ status: 404, code: 'resource_not_found', message: 'the resource you requested could not be located.' }] });
}

function search(query, params) {
    const words = query.toLowerCase().split(/\s+/).filter(w => w.length > 0);
    const found = foods.filter(f => {
        const text = (f.item_name + ' ' + f.brand_name).toLowerCase();
        return words.every(w => text.includes(w));
    });
    // results=START:END picks a range of the hits, 0:10 when not given.
    const [start, end] = (params.get('results') || '0:10').split(':').map(Number);
    const wanted = params.get('fields') ? params.get('fields').split(',') : null;
    const hits = found.slice(start, end).map(f => {
        const fields = {};
        for (const key of wanted || Object.keys(f)) {
            if (key in f) fields[key] = f[key];
        }
        return { _index: 'items', _type: 'item', _id: f.item_id, _score: 1, fields: fields };
    });
    return { total_hits: found.length, max_score: found.length > 0 ? 1 : null, hits: hits };
}

http.createServer((req, res) => {
    const url = new URL(req.url, 'http://localhost');
    const parts = url.pathname.split('/');
    if (req.method === 'GET' && parts[1] === 'v1_1' && parts[2] === 'search' && parts.length === 4) {
        // WWW.EscapeURL writes a space as '+'.
        return send(res, 200, search(decodeURIComponent(parts[3].replace(/\+/g, ' ')), url.searchParams));
    }
    if (req.method === 'GET' && url.pathname === '/v1_1/item') {
        // Leading zeros are ignored, so the 13-digit EAN form ScannerWindow sends finds a UPC-A.
        const code = (url.searchParams.get('upc') || '').replace(/^0+/, '');
        const food = foods.find(f => f.upc.replace(/^0+/, '') === code);
        return food ? send(res, 200, food) : notFound(res);
    }
    notFound(res);
}).listen(port, '127.0.0.1', () => console.log('Nutrition API stand-in on http://127.0.0.1:' + port));
