#!/bin/bash
# Stand-in for the program's update server (the maker's server is not part of this project).
# Publishes a so.db, and a skinOrganiser.exe when given, into a folder as the files the program downloads:
#   dbv     the database's version, read from its own version table
#   db.gz   the gzip-compressed so.db
#   exe.gz  the gzip-compressed skinOrganiser.exe
# and serves that folder over HTTP on 127.0.0.1:8765, the updateURI of the shipped so.db.
# Usage: stubs/update-server/serve.sh NEWER_SO_DB [SKINORGANISER_EXE]
set -euo pipefail

folder="$(mktemp -d)"
sqlite3 "$1" "SELECT version FROM version" | tr -d '\r\n' > "$folder/dbv"
gzip -c "$1" > "$folder/db.gz"
if [ $# -gt 1 ]; then
	gzip -c "$2" > "$folder/exe.gz"
fi

cd "$folder"
exec python3 -m http.server --bind 127.0.0.1 8765
