#!/usr/bin/env python3
"""Stand-in for the server's event-pack feed: serves the folder feed/ over HTTP on 127.0.0.1.

feed/packs.json lists the packs (the JSON of CEventPack), and feed/{id}/samples/{file} holds each
sample picture. Point the daemon at it with --Daemon:EventPackFeed=http://127.0.0.1:PORT (or the
SWBOT_EVENTPACK_FEED environment variable); the sync runs 30 s after a normal-mode start.
Usage: python3 serve.py [port]   (default 5790)
"""
import functools
import http.server
import os
import sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 5790
folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), "feed")
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
