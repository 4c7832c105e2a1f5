// Stand-in for the accounting program's Obdevo MainTCP server: the line protocol that the agent's commands
// speak (LOGIN, ESCAPE, R03, R01, R09, W04, W05) over the company, tables and files of a JSON data file,
// held in memory. Lines end with LF.
const net = require('net');
const fs = require('fs');

exports.start = (port, dataFile) => new Promise(resolve => {
  const data = JSON.parse(fs.readFileSync(dataFile, 'utf8'));
  net.createServer(socket => {
    const session = { loggedIn: false, escape: '\\' };
    let buffer = '';
    socket.setEncoding('utf8');
    socket.on('error', () => {});
    socket.on('data', chunk => {
      buffer += chunk;
      for (let end; (end = buffer.indexOf('\n')) >= 0; buffer = buffer.slice(end + 1)) {
        const line = buffer.slice(0, end).replace(/^\uFEFF|\r$/g, '');
        socket.write(answer(data, session, line).map(l => l + '\n').join(''));
      }
    });
    socket.write(data.welcome + '\n');
  }).listen(port, '127.0.0.1', resolve);
});

const fail = reason => { throw new Error(reason); };
const quote = value => `"${String(value ?? '').replace(/"/g, '\\"')}"`;
const checkFields = (known, fields) => fields.forEach(f => known.includes(f) || fail('Unknown field ' + f));
const byIndex = index => (a, b) => String(a[index]).localeCompare(String(b[index]), undefined, { numeric: true });

// FIELD=value pairs separated by commas; the escape character keeps a comma inside a value.
function pairs(text, escape) {
  const result = {};
  let pair = '';
  const add = () => {
    const i = pair.indexOf('=');
    if (pair) result[i < 0 ? pair : pair.slice(0, i)] = i < 0 ? '' : pair.slice(i + 1);
    pair = '';
  };
  for (let i = 0; i < text.length; i++) {
    if (text[i] === escape && text[i + 1] === ',') pair += text[++i];
    else if (text[i] === ',') add();
    else pair += text[i];
  }
  add();
  return result;
}

function answer(data, session, line) {
  const parts = line.split(',');
  if (parts[0] === 'LOGIN') {
    if (parts[1] !== data.company.NoCie) return ['LOGIN,ERR,Unknown company ' + parts[1]];
    if (parts[2] !== data.company.Username || parts[3] !== data.company.Password) return ['LOGIN,ERR,Invalid user or password'];
    session.loggedIn = true;
    return ['LOGIN,OK'];
  }
  if (parts[0] === 'ESCAPE') {
    session.escape = parts[1] || session.escape;
    return ['ESCAPE,OK,' + session.escape];
  }
  const [n, command] = parts;
  const ok = text => `${n},${command},OK,${text}`;
  const table = name => data.tables[name] || fail('Unknown table ' + name);
  const rowsOf = (rows, fields) => [ok('BEGIN'), ...rows.map(r => fields.map(f => quote(r[f])).join(',')), ok('END,' + rows.length)];
  try {
    if (!session.loggedIn) fail('Not logged in');
    switch (command) {
      case 'R03':
        return [ok('BEGIN'), ...table(parts[2]).fields.map(f => quote(f) + ',"C"'), ok('END')];
      case 'R01': {
        const t = table(parts[3]);
        const fields = parts.slice(6);
        let rows = t.rows;
        if (fields.length && fields[0].startsWith('/')) {
          const [field, value] = fields.shift().slice(1).split('==');
          checkFields(t.fields, [field]);
          rows = rows.filter(r => r[field] === value);
        }
        checkFields(t.fields, [parts[4], ...fields]);
        return rowsOf([...rows].sort(byIndex(parts[4])), fields);
      }
      case 'R09': {
        const rows = data.files[parts[3]] || fail('Unknown file ' + parts[3]);
        checkFields(Object.keys(rows[0]), parts.slice(6));
        return rowsOf(rows, parts.slice(6));
      }
      case 'W04': {
        const clients = data.tables.CLI;
        const client = pairs(parts.slice(3).join(','), session.escape);
        checkFields(clients.fields, Object.keys(client));
        if (!client.CNOM) fail('Client name CNOM is required');
        client.CNUM = String(Math.max(0, ...clients.rows.map(r => Number(r.CNUM))) + 1);
        clients.rows.push(client);
        return [ok(client.CNUM)];
      }
      case 'W05': {
        const invoice = pairs(parts.slice(3).join(','), session.escape);
        if (!data.tables.CLI.rows.some(r => r.CNUM === invoice.CNUM)) fail('Unknown client ' + invoice.CNUM);
        const solde = data.files['SOLDE.dbf'][0];
        invoice.NOFACT = solde.SNOFACT;
        solde.SNOFACT = String(Number(solde.SNOFACT) + 1);
        data.invoices.push(invoice);
        return [ok(invoice.NOFACT)];
      }
      default:
        return fail('Unknown command ' + command);
    }
  } catch (e) {
    return [`${n},${command},ERR,${e.message}`];
  }
}
