#!/bin/sh
# Usage: decompress_gz_core.sh <image.gz> <destination file> <task directory>
# Decompresses the image into a file, writing N% of the compressed input read to decompress_status.
# Stops when decompress_cancel_request appears.
set -e
gzip -dc < "$1" > "$2" &
pid=$!
total=$(stat -c %s "$1")
while kill -0 $pid 2>/dev/null; do
  if [ -e "$3/decompress_cancel_request" ]; then
    kill $pid
    exit 1
  fi
  read=$(sed -n 's/^pos:[[:space:]]*//p' /proc/$pid/fdinfo/0 2>/dev/null || echo 0)
  [ "$total" -gt 0 ] && printf "%s%%" "$(( ${read:-0} * 100 / total ))" > "$3/decompress_status"
  sleep 1
done
wait $pid
