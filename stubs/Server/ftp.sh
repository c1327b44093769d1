#!/usr/bin/env bash
# Starts the FTP side of the stand-in for the app's file server: Debian's python3-pyftpdlib on 127.0.0.1:21,
# user "ftpuser" with the password in cymeNo/src/Helper/FtpConstant.cs, rooted at the server stand-in's
# files folder (CYMENO_FILES, relative to the repository root; default stubs/Server/files), with write
# permissions, so a file uploaded by FTP is then served over HTTP by the server stand-in.
#   stubs/Server/ftp.sh [start|stop|status]
# It runs in the background; its pid goes to CYMENO_FTP_PIDFILE (default /tmp/cymeno-ftp.pid), its log to
# CYMENO_FTP_LOG (default /tmp/cymeno-ftp.log). Needs: apt-get install -y python3-pyftpdlib
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
files="${CYMENO_FILES:-stubs/Server/files}"
case "$files" in /*) ;; *) files="$repo/$files" ;; esac
pidfile="${CYMENO_FTP_PIDFILE:-/tmp/cymeno-ftp.pid}"
logfile="${CYMENO_FTP_LOG:-/tmp/cymeno-ftp.log}"
ftp_user="ftpuser"
ftp_password='<FTP_PASSWORD>'
ftp_port=21

running() { [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; }

case "${1:-start}" in
  stop)
    if running; then kill "$(cat "$pidfile")"; echo "FTP server stopped"; else echo "FTP server not running"; fi
    rm -f "$pidfile"
    exit 0 ;;
  status)
    if running; then echo "FTP server running (pid $(cat "$pidfile")), root $files"; exit 0; fi
    echo "FTP server not running"; exit 1 ;;
  start) ;;
  *) echo "usage: $0 [start|stop|status]" >&2; exit 2 ;;
esac

if running; then
  echo "FTP server already running (pid $(cat "$pidfile"))"
  exit 0
fi

# The folders the app changes into (it never creates them), plus the seed files the server also copies.
mkdir -p "$files/score" "$files/image/headpic" "$files/video" "$files/apk"
if [ -d "$here/seed/files" ]; then
  cp -rn "$here/seed/files/." "$files/" 2>/dev/null || true
fi

py=python3
for candidate in /usr/bin/python3 python3; do
  if "$candidate" -c 'import pyftpdlib' 2>/dev/null; then py="$candidate"; break; fi
done

FTP_ROOT="$files" FTP_USER="$ftp_user" FTP_PASSWORD="$ftp_password" FTP_PORT="$ftp_port" \
nohup "$py" -c '
import os
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

authorizer = DummyAuthorizer()
authorizer.add_user(os.environ["FTP_USER"], os.environ["FTP_PASSWORD"], os.environ["FTP_ROOT"], perm="elradfmwMT")
handler = FTPHandler
handler.authorizer = authorizer
handler.masquerade_address = "127.0.0.1"
handler.passive_ports = range(60000, 60200)
server = FTPServer(("127.0.0.1", int(os.environ["FTP_PORT"])), handler)
server.serve_forever()
' >"$logfile" 2>&1 &
echo $! >"$pidfile"

# Wait until it answers.
for _ in $(seq 1 50); do
  if "$py" -c "import socket; socket.create_connection(('127.0.0.1', $ftp_port), 0.2).close()" 2>/dev/null; then
    echo "FTP server on 127.0.0.1:$ftp_port (pid $(cat "$pidfile")), root $files"
    exit 0
  fi
  if ! running; then break; fi
  sleep 0.1
done
echo "FTP server did not start; see $logfile" >&2
cat "$logfile" >&2 || true
exit 1
