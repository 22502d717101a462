# Stand-in for SQL Server Express (browser, TDS, user instance) over SQLite files; stubs/run starts it.
import socket, socketserver, sqlite3, struct, threading
SOCK = '/tmp/sqlexpress-tsql-query'
COLL = bytes.fromhex('0904d00034')


def b(s, size='<B'):  # B_VARCHAR, or US_VARCHAR with '<H'
    e = s.encode('utf-16le')
    return struct.pack(size, len(e) // 2) + e


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def error(msg):
    t = struct.pack('<iBB', 50000, 1, 16) + b(msg, '<H') + b'\0\0' + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(t)) + t + done(2)


class Veza(socketserver.StreamRequestHandler):
    def handle(self):
        d = b''
        while h := self.rfile.read(8):
            d += self.rfile.read(struct.unpack_from('>H', h, 2)[0] - 8)
            if h[1] & 1:  # last packet of a message
                r, d = getattr(self, 't%d' % h[0])(d), b''
                for i in range(0, len(r), 4088):
                    p = r[i:i + 4088]
                    self.wfile.write(struct.pack('>BBHHBB', 4, i + 4088 >= len(r), len(p) + 8, 0, 1, 0) + p)

    def t18(self, d):  # PRELOGIN
        return struct.pack('>BHHBHHBHHB', 0, 16, 6, 1, 22, 1, 2, 23, 1, 255) + bytes([11, 0, 0, 0, 0, 0, 2, 0])

    def t16(self, d):  # LOGIN7
        o, n = struct.unpack_from('<HH', d, 82)
        try:
            self.db = sqlite3.connect(d[o:o + 2 * n].decode('utf-16le').replace('\\', '/'), isolation_level=None)
            self.db.execute('PRAGMA foreign_keys = ON')
        except sqlite3.Error as e:
            return error(str(e))
        ack = b'\x01\x74\x00\x00\x04' + b('sqlexpress') + bytes([11, 0, 0, 0])
        pipe = b('\\\\.\\pipe\\' + SOCK.replace('/', '\\'))
        return (b'\xe3\x08\x00\x07\x05' + COLL + b'\0' + struct.pack('<BHB', 0xE3, len(pipe) + 2, 0x13) + pipe + b'\0'
                + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0))

    def t1(self, d):  # SQL batch
        return self.run(d[struct.unpack_from('<I', d)[0]:].decode('utf-16le'), {})

    def t3(self, d):  # RPC: sp_executesql with NVARCHAR parameters
        i, p = struct.unpack_from('<I', d)[0] + 6, []
        while i < len(d):
            name = d[i + 3:i + 1 + 2 * d[i]].decode('utf-16le')  # without its @
            i += 10 + 2 * d[i]
            n, = struct.unpack_from('<H', d, i)
            p.append((name, None if n == 0xFFFF else d[i + 2:i + 2 + n].decode('utf-16le')))
            i += 2 + n % 0xFFFF
        return self.run(p[0][1], dict(p[2:]))

    def run(self, sql, args):
        try:
            c = self.db.execute(sql, args)
            rows = c.fetchall()
        except sqlite3.Error as e:
            return error(str(e))
        if not c.description:
            return done(0x10, max(c.rowcount, 0))
        ints = [all(r[j] is None or type(r[j]) is int for r in rows) for j in range(len(c.description))]
        out = struct.pack('<BH', 0x81, len(ints))
        for (name, *_), whole in zip(c.description, ints):
            out += b'\0\0\0\0\1\0' + (b'\x26\x08' if whole else b'\xe7\x40\x1f' + COLL) + b(name)
        for r in rows:
            out += b'\xd1'
            for v, whole in zip(r, ints):
                e = str(v).encode('utf-16le')
                out += (b'\0' if whole else b'\xff\xff') if v is None else \
                    b'\x08' + struct.pack('<q', v) if whole else struct.pack('<H', len(e)) + e
        return out + done(0x10, len(rows))


tcp = socketserver.ThreadingTCPServer(('127.0.0.1', 0), Veza)
threading.Thread(target=socketserver.ThreadingUnixStreamServer(SOCK, Veza).serve_forever).start()
threading.Thread(target=tcp.serve_forever).start()
udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
udp.bind(('127.0.0.1', 1434))
reply = ('ServerName;localhost;InstanceName;SQLEXPRESS;IsClustered;No;Version;11.0;tcp;%d;;' % tcp.server_address[1]).encode()
while True:
    udp.sendto(b'\x05' + struct.pack('<H', len(reply)) + reply, udp.recvfrom(99)[1])
