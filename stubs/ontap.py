#!/usr/bin/env python3
# Stand-in for a NetApp ONTAP cluster's ONTAPI, answering snapmirror-get-iter from the XML file RECORDS over HTTPS
# with a new certificate in CERTIFICATE: python3 stubs/ontap.py PORT RECORDS USER:PASSWORD CERTIFICATE
import base64, ssl, subprocess, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

port, records, credentials, certificate = sys.argv[1:]
ns = "{http://www.netapp.com/filer/admin}"


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.headers["Authorization"] != "Basic " + base64.b64encode(credentials.encode()).decode():
            return self.send_error(401)
        query = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"]))).findall(".//" + ns + "query/*/*")
        found = [ET.tostring(record, "unicode") for record in ET.parse(records).getroot()
                 if all(record.findtext(field.tag[len(ns):]) == field.text for field in query)]
        self.send_response(200)
        self.end_headers()
        self.wfile.write(('<netapp xmlns="%s"><results status="passed">%s</results></netapp>'
                          % (ns[1:-1], "".join(found))).encode())


subprocess.run("openssl req -x509 -nodes -subj /CN=ontap -addext subjectAltName=IP:127.0.0.1".split()
               + ["-keyout", certificate, "-out", certificate])
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(certificate)
server = HTTPServer(("127.0.0.1", int(port)), Handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
