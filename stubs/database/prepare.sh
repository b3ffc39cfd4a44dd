#!/usr/bin/env bash
# Stand-in for the Pulsar Oracle server: PostgreSQL on localhost:1521 with database "PULSAR" (schema.sql),
# roles "PULSAR_UPDATE" (trusted from loopback) and "JKOWALSKI" (password Haslo123), seeded with update files
# including the PulsarErp stand-in. Run as root, non-interactive; re-running recreates the database.
set -euo pipefail
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
repo=$(cd "$here/../.." && pwd)
pgdata=/var/tmp/pulsar-pg
port=1521
seed=$here/bin/seed                          # git-ignored copies of the seeded file bodies
erp=$repo/stubs/PulsarErp/bin/publish        # git-ignored build of the ERP stand-in
export PGOPTIONS="-c client_min_messages=warning" DEBIAN_FRONTEND=noninteractive DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

pgbin() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n1; }
if [ ! -x "$(pgbin)/postgres" ]; then
    apt-get update -q && apt-get install -y -q postgresql
fi
bin=$(pgbin)
as_pg() { (cd / && runuser -u postgres -- "$@"); }
sql() { as_pg "$bin/psql" -X -q -v ON_ERROR_STOP=1 -h "$pgdata" -p "$port" "$@"; }

if [ ! -s "$pgdata/PG_VERSION" ]; then
    rm -rf "$pgdata"
    install -d -o postgres -g postgres -m 700 "$pgdata"
    as_pg "$bin/initdb" -D "$pgdata" -U postgres -E UTF8 --no-locale --auth-local=peer --auth-host=scram-sha-256 >/dev/null
    printf "listen_addresses = 'localhost'\nport = %s\nunix_socket_directories = '%s'\n" "$port" "$pgdata" >>"$pgdata/postgresql.conf"
fi
cat >"$pgdata/pg_hba.conf" <<'EOF'
local all postgres                     peer
host  all "PULSAR_UPDATE" 127.0.0.1/32 trust
host  all "PULSAR_UPDATE" ::1/128      trust
host  all all             127.0.0.1/32 scram-sha-256
host  all all             ::1/128      scram-sha-256
EOF
chown postgres:postgres "$pgdata/pg_hba.conf"
if as_pg "$bin/pg_ctl" -D "$pgdata" status >/dev/null 2>&1; then
    as_pg "$bin/pg_ctl" -D "$pgdata" reload >/dev/null
else
    as_pg "$bin/pg_ctl" -D "$pgdata" -l "$pgdata/server.log" -w -t 60 start >/dev/null
fi

sql -d postgres -v pw=Haslo123 <<'EOF'
drop database if exists "PULSAR" with (force);
drop role if exists "PULSAR_UPDATE";
drop role if exists "JKOWALSKI";
create role "PULSAR_UPDATE" login;
create role "JKOWALSKI" login password :'pw';
create database "PULSAR";
EOF
sql -d PULSAR <"$here/schema.sql"

dotnet publish "$repo/stubs/PulsarErp/PulsarErp.csproj" -c Release -o "$erp" -nologo -v q

# Builds the file bodies (archives with python's zipfile) and prints COPY ... FROM STDIN data for psql.
python3 - "$erp" "$seed" <<'EOF' | sql -d PULSAR
import csv, hashlib, io, os, random, sys, zipfile, zlib
erp, seed = sys.argv[1:3]
os.makedirs(seed, exist_ok=True)
stamp = (2024, 5, 10, 12, 0, 0)

def archive(*entries):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, 'w', zipfile.ZIP_DEFLATED) as z:
        for name, body, mode in entries:
            info = zipfile.ZipInfo(name, stamp)
            info.create_system, info.external_attr, info.compress_type = 3, (0o100000 | mode) << 16, zipfile.ZIP_DEFLATED
            z.writestr(info, body)
    return buf.getvalue()

def built(name):
    with open(os.path.join(erp, name), 'rb') as f:
        return f.read()

apps = [('PULSAR_NET', 1), ('PULSAR_ERP', 1), ('STARY_KLIENT', 0), ('NARZEDZIA', None)]
# (application, file name, action, description, body of the current version)
files = [
    ('PULSAR_NET', 'Pulsar.Net.dll', 1, 'Biblioteka Pulsar.Net', b'MZ' + random.Random(7).randbytes(600000)),
    ('PULSAR_NET', 'Pulsar.Net.dll.config', 1, 'Konfiguracja Pulsar.Net',
     b'<?xml version="1.0" encoding="utf-8"?>\r\n<configuration>\r\n  <appSettings>\r\n    <add key="Baza" value="PULSAR" />\r\n  </appSettings>\r\n</configuration>\r\n'),
    ('PULSAR_NET', 'Pulsar.Net.Stary.dll', 2, 'Wycofany modul', b'MZ stary modul Pulsar.Net\n'),
    ('PULSAR_ERP', 'DX_DLL_24.1.zip', 1, 'Biblioteki DX 24.1', archive(
        ('DevExpress.Data.v24.1.dll', b'MZ DevExpress.Data 24.1 stand-in\n', 0o644),
        ('DevExpress.Utils.v24.1.dll', b'MZ DevExpress.Utils 24.1 stand-in\n', 0o644))),
    ('PULSAR_ERP', 'Pulsar.Erp.zip', 1, 'Aplikacja Pulsar ERP', archive(
        ('PulsarErp.exe', built('PulsarErp'), 0o755),
        ('PulsarErp.dll', built('PulsarErp.dll'), 0o644),
        ('PulsarErp.runtimeconfig.json', built('PulsarErp.runtimeconfig.json'), 0o644))),
    ('PULSAR_ERP', 'pulsar.ini', 1, 'Konfiguracja Pulsar ERP', b'[Pulsar]\r\nBaza=PULSAR\r\nJezyk=pl\r\n'),
    ('PULSAR_ERP', 'Pulsar.Erp.Stary.dll', 2, 'Wycofany modul', b'MZ stary modul Pulsar ERP\n'),
]

def version(vid, fid, when, desc, body):
    return [vid, fid, when, len(body), desc, '%08X' % zlib.crc32(body), hashlib.md5(body).hexdigest().upper(), '\\x' + body.hex()]

pliki, wersje = [], []
for fid, (app, name, action, desc, body) in enumerate(files, 1):
    if fid == 1:  # an older, no longer current version of the first file
        wersje.append(version(10 * fid, fid, '2024-01-15 08:00:00', 'Poprzednia wersja', b'MZ poprzednia wersja\n'))
    pliki.append([fid, name, 10 * fid + 1, desc, app, action])
    wersje.append(version(10 * fid + 1, fid, '2024-05-%02d 12:00:00' % (10 + fid), 'Wersja biezaca', body))
    with open(os.path.join(seed, name), 'wb') as f:
        f.write(body)

out = csv.writer(sys.stdout, lineterminator='\n')
for table, cols, rows in [
        ('ga_aplikacje', 'nazwa_aplik, czy_net', apps),
        ('ga_wersje', 'id_wersji_pliku, id_pliku, data_wersji, rozmiar_wersji, opis, crc32h, md5h, zawartosc_wersji', wersje),
        ('ga_pliki', 'id_pliku, nazwa_pliku, id_wersji_pliku_akt, opis, nazwa_aplik, czynnosc', pliki),
        ('plt_sl_uzytkownicy', 'id_uzytkownika, login, baza_nazwa', [(1, 'JKOWALSKI', 'PULSAR')])]:
    print(f'copy {table} ({cols}) from stdin with (format csv);')
    out.writerows(rows)
    print('\\.')
    sys.stdout.flush()
EOF
echo "PostgreSQL stand-in ready: localhost:$port, database PULSAR, data in $pgdata"
