// Starts the stand-ins on 127.0.0.1: Amazon SQS (the npm package local-aws-sqs) on port 9324 with the
// agent's queue "obdevo" and the reply queue "obdevo-replies", the Progression server (plive.js) on
// port 8090, and the Obdevo MainTCP server (maintcp.js) on port 2131.
// Usage: PLIVE_USER=<user> PLIVE_PASSWORD=<password> node stubs/start.js [<MainTCP data file>]
const path = require('path');
const { createSqsServer } = require('local-aws-sqs');
const plive = require('./plive');
const maintcp = require('./maintcp');

(async () => {
  await createSqsServer({ port: 9324, hostname: '127.0.0.1', queues: [{ QueueName: 'obdevo' }, { QueueName: 'obdevo-replies' }] });
  await plive.start(8090, process.env.PLIVE_USER, process.env.PLIVE_PASSWORD, 'http://127.0.0.1:9324/123456789012/obdevo');
  await maintcp.start(2131, process.argv[2] || path.join(__dirname, 'maintcp-data.json'));
  console.log('ready');
})();
