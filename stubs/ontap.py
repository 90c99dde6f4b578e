#!/usr/bin/env python3
# Stand-in for a NetApp ONTAP cluster's ONTAPI, answering snapmirror-get-iter from the XML file RECORDS:
# python3 stubs/ontap.py PORT RECORDS USER:PASSWORD
import base64, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

port, records, credentials = sys.argv[1:]
ns = "{http://www.netapp.com/filer/admin}"


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/servlets/netapp.servlets.admin.XMLrequest_filer":
            return self.send_error(404)
        if self.headers["Authorization"] != "Basic " + base64.b64encode(credentials.encode()).decode():
            return self.send_error(401)
        query = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"]))).findall(ns + "snapmirror-get-iter/" + ns + "query/*/*")
        found = [ET.tostring(record, "unicode") for record in ET.parse(records).getroot()
                 if all(record.findtext(field.tag[len(ns):]) == field.text for field in query)]
        self.send_response(200)
        self.end_headers()
        self.wfile.write(('<netapp xmlns="%s"><results status="passed"><attributes-list>%s</attributes-list><num-records>%d</num-records></results></netapp>'
                          % (ns[1:-1], "".join(found), len(found))).encode())


HTTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
