// Stand-in for the campus directory (Active Directory at directory.example), a sign-in service.
// An LDAP server on 127.0.0.1:389 that checks a user's password on bind and answers a search by
// sAMAccountName with the user's DN and memberOf, from users.txt.
const fs = require('fs')
const ldap = require('ldapjs')

// FA for September to December, SP for January to April, SU for May to August, then the two-digit year.
const now = new Date()
const semester = (now.getMonth() >= 8 ? 'FA' : now.getMonth() >= 4 ? 'SU' : 'SP') + String(now.getFullYear() % 100).padStart(2, '0')

const users = {}
for (const line of fs.readFileSync(`${__dirname}/users.txt`, 'utf8').split('\n')) {
  if (!line.trim() || line.startsWith('#')) continue
  const [name, password, groups] = line.trim().split(';')
  users[name.toLowerCase()] = {
    password,
    dn: `CN=${name},OU=Users,DC=directory,DC=example`,
    attributes: {
      sAMAccountName: name,
      memberOf: groups.split(',').filter(Boolean).map(g => `CN=${g.replace('{semester}', semester)},OU=Groups,DC=directory,DC=example`)
    }
  }
}

const server = ldap.createServer({ strictDN: false })

server.bind('', (req, res, next) => {
  // Mono binds with the bare user name.
  const user = users[String(req.dn).toLowerCase()]
  const accepted = Boolean(user) && user.password === req.credentials
  console.log(`directory: bind as ${req.dn}: ${accepted ? 'accepted' : 'refused'}`)
  if (!accepted) return next(new ldap.InvalidCredentialsError())
  res.end()
  return next()
})

server.search('', (req, res, next) => {
  console.log(`directory: search ${req.filter}`)
  for (const user of Object.values(users)) {
    if (req.filter.matches(user.attributes)) res.send({ dn: user.dn, attributes: user.attributes })
  }
  res.end()
  return next()
})

server.listen(389, '127.0.0.1', () => console.log('directory: listening on 127.0.0.1:389'))
