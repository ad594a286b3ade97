# Stand-in for the update server (a server that can't be had here).
# Packs the built stand-in launcher and the built updater into Games/CalmeVoLauncher.zip,
# then serves stubs/server on 127.0.0.1:5436 until stopped. Build first (see README).
import functools
import http.server
import os
import zipfile

here = os.path.dirname(os.path.abspath(__file__))
root = os.path.join(here, "server")
entries = {
    "CalmeVoLauncher.exe": os.path.join(here, "CalmeVoLauncher", "bin", "Debug", "net48", "CalmeVoLauncher.exe"),
    "CalmeVo.exe": os.path.join(here, "..", "src", "bin", "Debug", "net48", "CalmeVo.exe"),
}

with zipfile.ZipFile(os.path.join(root, "Games", "CalmeVoLauncher.zip"), "w", zipfile.ZIP_DEFLATED) as archive:
    for name, path in entries.items():
        archive.write(path, name)

handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=root)
print("Serving", root, "on http://127.0.0.1:5436/")
http.server.ThreadingHTTPServer(("127.0.0.1", 5436), handler).serve_forever()
