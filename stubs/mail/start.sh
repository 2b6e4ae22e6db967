#!/bin/sh
# Starts the mail server stand-in (stubs/mail/smtp_server.py, Debian's python3-aiosmtpd) in the
# background on 127.0.0.1, port 2525 by default, with STARTTLS and a self-signed certificate for
# localhost made now with openssl. It prints the settings the game and the tests need, so use it as
#   eval "$(stubs/mail/start.sh)"
# Settings: MAIL_STATE (folder for the certificate, the CA bundle, the pid and the log;
# default ./data/mail-server), MAIL_DIR (received .eml files; default $MAIL_STATE/messages),
# SMTP_LISTEN_PORT (2525). Stop it with: kill "$(cat "$MAIL_STATE/server.pid")"
set -eu

here=$(cd "$(dirname "$0")" && pwd)
state=${MAIL_STATE:-$PWD/data/mail-server}
mkdir -p "$state"
state=$(cd "$state" && pwd)
maildir=${MAIL_DIR:-$state/messages}
mkdir -p "$maildir"
maildir=$(cd "$maildir" && pwd)
port=${SMTP_LISTEN_PORT:-2525}
py=/usr/bin/python3

if ! "$py" -c 'import aiosmtpd' 2>/dev/null; then
	if [ "$(id -u)" = 0 ]; then
		echo "installing python3-aiosmtpd" >&2
		apt-get update >&2 && apt-get install -y python3-aiosmtpd >&2
	else
		echo "python3-aiosmtpd is missing: sudo apt-get install -y python3-aiosmtpd" >&2
		exit 1
	fi
fi

# A server left from an earlier start of this script is stopped first.
if [ -f "$state/server.pid" ]; then
	kill "$(cat "$state/server.pid")" 2>/dev/null || true
	rm -f "$state/server.pid"
	sleep 0.5
fi

# A new certificate for each start: CN=localhost, valid for localhost and 127.0.0.1.
openssl req -x509 -newkey rsa:2048 -nodes -days 7 \
	-keyout "$state/key.pem" -out "$state/cert.pem" \
	-subj "/CN=localhost" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null

# SSL_CERT_FILE replaces the system's trust list, so the bundle holds the system's CAs too.
system_cas=/etc/ssl/certs/ca-certificates.crt
{ [ -f "$system_cas" ] && cat "$system_cas"; cat "$state/cert.pem"; } > "$state/ca-bundle.pem"

nohup "$py" "$here/smtp_server.py" --host 127.0.0.1 --port "$port" --mail-dir "$maildir" \
	--cert "$state/cert.pem" --key "$state/key.pem" > "$state/server.log" 2>&1 &
echo $! > "$state/server.pid"

# Ready when the port answers.
i=0
until "$py" -c "import socket,sys; socket.create_connection(('127.0.0.1', $port), 1).close()" 2>/dev/null; do
	i=$((i + 1))
	if [ $i -gt 50 ] || ! kill -0 "$(cat "$state/server.pid")" 2>/dev/null; then
		echo "mail server did not start; see $state/server.log" >&2
		cat "$state/server.log" >&2
		exit 1
	fi
	sleep 0.2
done

echo "export SMTP_HOST=localhost"
echo "export SMTP_PORT=$port"
echo "export MAIL_DIR='$maildir'"
echo "export SSL_CERT_FILE='$state/ca-bundle.pem'"
