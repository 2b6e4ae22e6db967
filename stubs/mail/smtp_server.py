#!/usr/bin/python3
"""Stands in for the mail server the password mail goes to (the game sends through SmtpClient with
STARTTLS and a user name and password): Debian's python3-aiosmtpd on this machine, STARTTLS with a
certificate made at run time, AUTH accepted for any credentials (after STARTTLS), and every message
written to MAIL_DIR as one .eml file, so a test can read the security key from it.

Settings (environment, or the options below): SMTP_LISTEN_HOST (127.0.0.1), SMTP_LISTEN_PORT (2525),
MAIL_DIR (folder for the .eml files), MAIL_CERT and MAIL_KEY (PEM certificate and key).
Start it with stubs/mail/start.sh, which makes the certificate first.
"""
import argparse
import os
import signal
import ssl
import threading
import time
import warnings

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult, syntax


class SaveToFolder:
    """Writes each accepted message to the folder as <time>-<n>.eml."""

    def __init__(self, folder):
        self.folder = folder
        self.count = 0
        self.lock = threading.Lock()
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        with self.lock:
            self.count += 1
            name = "%s-%04d.eml" % (time.strftime("%Y%m%d-%H%M%S"), self.count)
        path = os.path.join(self.folder, name)
        tmp = path + ".part"
        with open(tmp, "wb") as f:
            f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n"
                     % (envelope.mail_from, ", ".join(envelope.rcpt_tos))).encode())
            content = envelope.original_content or envelope.content
            f.write(content if isinstance(content, bytes) else content.encode())
        os.replace(tmp, path)  # a reader never sees half a message
        print("mail to %s saved as %s" % (", ".join(envelope.rcpt_tos), path), flush=True)
        return "250 Message accepted for delivery"


class CaseFreeAuthSMTP(SMTP):
    """SMTP whose AUTH takes the mechanism name in any case, as RFC 4954 says; .NET's SmtpClient
    sends "AUTH login", which aiosmtpd 1.4 would refuse as an unknown mechanism."""

    @syntax("AUTH <mechanism>")
    async def smtp_AUTH(self, arg):
        if arg:
            parts = arg.split(None, 1)
            arg = " ".join([parts[0].upper()] + parts[1:])
        return await super().smtp_AUTH(arg)


class MailController(Controller):
    def factory(self):
        return CaseFreeAuthSMTP(self.handler, **self.SMTP_kwargs)


def accept_any(server, session, envelope, mechanism, auth_data):
    # Any user name and password (the game's placeholder ones included) signs in.
    return AuthResult(success=True)


def main():
    warnings.filterwarnings("ignore", message="Session.login_data")
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--host", default=os.environ.get("SMTP_LISTEN_HOST", "127.0.0.1"))
    p.add_argument("--port", type=int, default=int(os.environ.get("SMTP_LISTEN_PORT", "2525")))
    p.add_argument("--mail-dir", default=os.environ.get("MAIL_DIR", "mail"))
    p.add_argument("--cert", default=os.environ.get("MAIL_CERT", "cert.pem"))
    p.add_argument("--key", default=os.environ.get("MAIL_KEY", "key.pem"))
    a = p.parse_args()

    tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls.load_cert_chain(a.cert, a.key)

    controller = MailController(
        SaveToFolder(os.path.abspath(a.mail_dir)),
        hostname=a.host,
        port=a.port,
        tls_context=tls,          # offered as STARTTLS
        require_starttls=True,    # nothing but EHLO/STARTTLS/QUIT before TLS
        auth_require_tls=True,
        authenticator=accept_any,
        auth_required=True,       # the game signs in before sending
    )
    controller.start()
    print("mail server on %s:%d (STARTTLS), messages in %s" % (a.host, a.port, os.path.abspath(a.mail_dir)), flush=True)

    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda *_: stop.set())
    signal.signal(signal.SIGINT, lambda *_: stop.set())
    stop.wait()
    controller.stop()


if __name__ == "__main__":
    main()
