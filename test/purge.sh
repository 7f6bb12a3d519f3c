#!/bin/sh
# Builds PurgeArchive and runs the real .exe under Mono against a registry and an archive folder
# made in a temporary folder. Ends with "N passed, N failed"; exits non-zero on a failure.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -nologo -v q >/dev/null || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
export MONO_REGISTRY_PATH="$tmp/registry"
archive="$tmp/archive"
log="$archive/PurgeArchive.log"
passed=0
failed=0

check() { # name, then a shell condition
  if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}

# Writes archivePath (the value given) and makes the archive with folders 10, 6 and 3 days old.
setup() {
  key="$MONO_REGISTRY_PATH/LocalMachine/software/northwind lending/filewatcher"
  mkdir -p "$key"
  echo "<values><value name=\"archivePath\" type=\"string\">$1</value></values>" >"$key/values.xml"
  rm -rf "$archive"
  mkdir -p "$archive/old10/inner" "$archive/mid6" "$archive/new3"
  echo data >"$archive/old10/inner/file.txt"
  touch -d '10 days ago' "$archive/old10"
  touch -d '6 days ago' "$archive/mid6"
  touch -d '3 days ago' "$archive/new3"
}

run() { mono src/bin/Debug/net48/PurgeArchive.exe "$@"; }

setup "$archive/"
check "no argument: folders older than 7 days go with their contents, younger ones stay" \
  'run && [ ! -e "$archive/old10" ] && [ -d "$archive/mid6" ] && [ -d "$archive/new3" ]'
check "log: start time, archive path, days and one line for each deleted folder" \
  'grep -q "^PurgeArchive running - " "$log" && grep -qx "Archive Path: $archive/" "$log" &&
   grep -qx "Purging files older than 7 days." "$log" &&
   [ "$(grep "^Deleting directory" "$log")" = "Deleting directory $archive/old10" ]'

setup "$archive/"
check "argument 5: folders older than 5 days go, younger ones stay" \
  'run 5 && [ ! -e "$archive/old10" ] && [ ! -e "$archive/mid6" ] && [ -d "$archive/new3" ] &&
   grep -qx "Purging files older than 5 days." "$log" && [ "$(grep -c "^Deleting directory" "$log")" = 2 ]'

setup "$archive"
check "archivePath without a trailing separator: the log is inside the archive folder" \
  'run && grep -qx "Deleting directory $archive/old10" "$log"'

setup "$archive"
chattr +i "$archive/old10/inner/file.txt"
check "a folder that can't be deleted is logged, the rest still go and the run fails" \
  'run 5; r=$?; chattr -i "$archive/old10/inner/file.txt"; [ $r = 1 ] && [ ! -e "$archive/mid6" ] &&
   grep -q "^Could not delete directory $archive/old10: " "$log"'

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
