#!/bin/sh
# Usage: decompress_gz.sh <image.gz> <destination> <decompression script name>
# Starts the decompression in the background and prints the task directory that reports on it:
#   decompress_lock            exists while the task runs
#   decompress_status          starting, N%, completed, failed or cancelled (no line end)
#   decompress_cancel_request  created by the caller to cancel the task
#   launch_errors              errors of starting the task
#   decompress_errors          errors of the decompression
#   decompression_log          what the task did
set -e
scripts=$(dirname "$0")
task=$(mktemp -d "$(dirname "$0")/decompress_task.XXXXXXXXXX")
# The caller reads the files of the task directory without sudo.
chmod 755 "$task"
printf starting > "$task/decompress_status"
: > "$task/launch_errors"
touch "$task/decompress_lock"
nohup sh -c '
  task=$1
  echo "decompression of $2 to $3 started at $(date)" > "$task/decompression_log"
  if sh "$4" "$2" "$3" "$task" 2> "$task/decompress_errors"; then
    [ -e "$task/decompress_cancel_request" ] && status=cancelled || status=completed
  else
    [ -e "$task/decompress_cancel_request" ] && status=cancelled || status=failed
  fi
  echo "decompression $status at $(date)" >> "$task/decompression_log"
  printf $status > "$task/decompress_status"
  rm -f "$task/decompress_lock"
' decompress "$task" "$1" "$2" "$scripts/$3" </dev/null >/dev/null 2>>"$task/launch_errors" &
printf '%s' "$task"
