// Stand-in for the Progression server (PLive): GET <Url>/getQueueUrl with the Basic credentials that it
// was started with answers the agent's queue URL, with a new pass key in the PassKey header; else 401.
const http = require('http');
const crypto = require('crypto');

exports.start = (port, user, password, queueUrl) => new Promise(resolve => {
  const credentials = 'Basic ' + Buffer.from(`${user}:${password}`).toString('base64');
  http.createServer((req, res) => {
    if (req.method !== 'GET' || !req.url.endsWith('/getQueueUrl')) {
      res.writeHead(404);
      return res.end();
    }
    if (req.headers.authorization !== credentials) {
      res.writeHead(401);
      return res.end('Unauthorized');
    }
    res.writeHead(200, { PassKey: crypto.randomUUID() });
    res.end(queueUrl);
  }).listen(port, '127.0.0.1', resolve);
});
