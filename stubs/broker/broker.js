// Stand-in for Paint's MQTT broker: aedes (a real MQTT broker) over TLS on 127.0.0.1:8883.
// The certificate, for localhost, is made with openssl on the first start and trusted for Mono
// with cert-sync --user, so Paint's certificate check passes with no errors (its subject is new
// each time, as cert-sync keeps the first certificate of a subject). Paint asks for
// TLS 1.0, which Node accepts only with the lowest security level.
const { execFileSync } = require('node:child_process')
const fs = require('node:fs')
const path = require('node:path')
const tls = require('node:tls')
const { Aedes } = require('aedes')

const dir = path.join(__dirname, 'cert')
const key = path.join(dir, 'key.pem')
const cert = path.join(dir, 'cert.pem')

if (!fs.existsSync(cert)) {
  fs.mkdirSync(dir, { recursive: true })
  execFileSync('openssl', ['req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '3650', '-keyout', key,
    '-out', cert, '-subj', '/CN=localhost/O=Paint test broker ' + Date.now(), '-addext', 'subjectAltName=DNS:localhost'], { stdio: 'ignore' })
  execFileSync('cert-sync', ['--user', cert], { stdio: 'ignore' })
}

Aedes.createBroker().then((broker) => {
  const options = { key: fs.readFileSync(key), cert: fs.readFileSync(cert), minVersion: 'TLSv1', ciphers: 'DEFAULT:@SECLEVEL=0' }
  tls.createServer(options, broker.handle).listen(8883, '127.0.0.1', () => console.log('broker listening on 127.0.0.1:8883'))
})
