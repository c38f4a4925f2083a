// Stand-in for Amazon S3: s3rver on 127.0.0.1:4568 with the bucket scriptuploads.example, data in stubs/data.
// `node stubs/s3rver.js COMMAND...` runs COMMAND against it, then stops with COMMAND's exit code.
const { spawn } = require('child_process');
const S3rver = require('s3rver');
require('s3rver/lib/models/account').DUMMY_ACCOUNT.createKeyPair('YOUR_ACCESS_KEY_ID', 'YOUR_SECRET_ACCESS_KEY');

const server = new S3rver({
  address: '127.0.0.1',
  port: 4568,
  silent: true,
  directory: __dirname + '/data',
  configureBuckets: [{ name: 'scriptuploads.example' }],
});

server.run().then(() => {
  const [command, ...args] = process.argv.slice(2);
  if (!command) return;
  const env = { ...process.env, AWS_ENDPOINT_URL_S3: 'http://127.0.0.1:4568' };
  spawn(command, args, { stdio: 'inherit', env }).on('exit', (code) => server.close(() => process.exit(code ?? 1)));
});
