// Stand-in for the lab Macs (devices reached over SSH as user remote at <host>.lab.example).
// An SSH server on port 22 of each sample host's loopback address in lab.txt, holding the shell
// conversation RemoteMac has with a Mac: sudo -S asks for the password and checks it, the NoMachine
// server restart and the reboot print what a Mac prints, and the reboot ends the connection.
const fs = require('fs')
const { generateKeyPairSync } = require('crypto')
const { Server } = require('ssh2')

const USER = 'remote'
const PASSWORD = '<ssh-password>'
const PROMPT = 'remote$ '
const hostKey = generateKeyPairSync('rsa', {
  modulusLength: 2048,
  publicKeyEncoding: { type: 'pkcs1', format: 'pem' },
  privateKeyEncoding: { type: 'pkcs1', format: 'pem' }
}).privateKey

function converse (host, stream, client) {
  let input = ''
  let asked = null // the command that sudo -S asked the password for
  const print = text => stream.write(text.replace(/\n/g, '\r\n'))
  const run = command => {
    if (command === '/etc/NX/nxserver --restart') {
      print('NX> 111 New connections to NoMachine server are enabled.\nNX> 161 Enabled service: nxd.\n')
    } else if (command.startsWith('shutdown -r now')) {
      print('\nSystem shutdown time has arrived\n')
      console.log(`${host}: rebooting`)
      stream.exit(0)
      stream.end()
      return client.end()
    } else {
      print(`${command.split(' ')[0]}: command not found\n`)
    }
    print(PROMPT)
  }
  const answer = line => {
    if (asked !== null) {
      const command = asked
      asked = null
      if (line === PASSWORD) return run(command)
      console.log(`${host}: wrong sudo password`)
      return print('sudo: incorrect password\n' + PROMPT)
    }
    console.log(`${host}: ${line}`)
    const sudo = /^sudo -S (.+)$/.exec(line)
    if (!sudo) return run(line)
    asked = sudo[1]
    print('Password:')
  }
  stream.on('data', data => {
    input += data
    let end
    while ((end = input.search(/[\r\n]/)) >= 0) {
      const line = input.slice(0, end).trim()
      input = input.slice(end + 1)
      if (line) answer(line)
    }
  })
  print(PROMPT)
}

for (const line of fs.readFileSync(`${__dirname}/lab.txt`, 'utf8').split('\n')) {
  const [, file, address] = line.trim().split(/\s+/)
  if (line.startsWith('#') || !address) continue
  const host = file.replace(/\.[^.]*$/, '')
  new Server({ hostKeys: [hostKey] }, client => {
    client.on('authentication', ctx => {
      if (ctx.method === 'password' && ctx.username === USER && ctx.password === PASSWORD) return ctx.accept()
      ctx.reject(['password'])
    }).on('session', accept => {
      accept().on('pty', accept => accept()).on('shell', accept => converse(host, accept(), client))
    }).on('error', err => console.log(`${host}: ${err.message}`))
  }).listen(22, address, () => console.log(`${host}: listening on ${address}:22`))
}
