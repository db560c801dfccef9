#!/usr/bin/env bash
# The SSH test host: Debian's openssh-server on 127.0.0.1 with a test account whose PATH (also under
# sudo) holds the host-tool stand-ins of stubs/ssh-host/. Runs as root.
#   .ci/ssh-host.sh start   installs openssh-server and sudo when missing, creates the account, starts
#                           sshd on a free port and prints the VIIS_TEST_SSH_* exports (also kept in
#                           $VIIS_SSH_HOST_DIR/env); the same sshd stands in for deployed SVMs on port
#                           22, which the code uses for them, with their klconfig account (no password),
#                           also at 127.0.0.2 (an address other than the loopback's own); root logs in
#                           by key only, with the keys in the file $VIIS_TEST_SSH_ROOT_KEYS (where a
#                           Virtuozzo node gets the deployment's temporary key)
#   .ci/ssh-host.sh stop    stops that sshd
# VIIS_SSH_HOST_DIR and VIIS_SSH_HOST_USER (the account, viistest) let several hosts run on one machine.
set -euo pipefail
dir=${VIIS_SSH_HOST_DIR:-/tmp/viis-ssh-host}
user=${VIIS_SSH_HOST_USER:-viistest}
svm_user=klconfig
stubs="$(cd "$(dirname "$0")/.." && pwd)/stubs/ssh-host"

stop() {
  if [ -f "$dir/sshd.pid" ]; then kill "$(cat "$dir/sshd.pid")" 2>/dev/null || true; rm -f "$dir/sshd.pid"; fi
}

start() {
  if [ ! -x /usr/sbin/sshd ] || ! command -v sudo >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq >&2
    apt-get install -y -qq --no-install-recommends openssh-server sudo >&2
  fi
  stop
  mkdir -p "$dir" /run/sshd
  chmod 755 "$dir"
  # The tools are copied so that the account can run them wherever the checkout lies.
  rm -rf "$dir/bin"; cp -r "$stubs" "$dir/bin"; chmod -R a+rX "$dir/bin"
  id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
  password=$(head -c 18 /dev/urandom | base64 | tr -dc 'A-Za-z0-9')
  echo "$user:$password" | chpasswd
  id "$svm_user" >/dev/null 2>&1 || useradd -m -s /bin/sh "$svm_user"
  passwd -d "$svm_user" >/dev/null
  path="$dir/bin:/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin"
  printf '%s\n' "$user ALL=(ALL) ALL" "Defaults:$user secure_path=\"$path\", lecture=never" > "/etc/sudoers.d/$user"
  echo "$svm_user ALL=(root) NOPASSWD: $dir/bin/svm-password" > "/etc/sudoers.d/$user-svm"
  chmod 440 "/etc/sudoers.d/$user" "/etc/sudoers.d/$user-svm"
  [ -f "$dir/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/host_key"
  port=
  for _ in $(seq 100); do
    p=$((20000 + RANDOM % 40000))
    if ! (exec 3<>"/dev/tcp/127.0.0.1/$p") 2>/dev/null; then port=$p; break; fi
  done
  [ -n "$port" ] || { echo "no free port found" >&2; exit 1; }
  cat > "$dir/sshd_config" <<CONF
Port $port
Port 22
ListenAddress 127.0.0.1
ListenAddress 127.0.0.2
HostKey $dir/host_key
PidFile $dir/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication yes
PermitRootLogin prohibit-password
StrictModes no
PermitEmptyPasswords yes
AllowUsers $user $svm_user root
SetEnv PATH=$path
Match User root
  AuthorizedKeysFile $dir/root_authorized_keys
CONF
  install -m 600 /dev/null "$dir/root_authorized_keys"
  /usr/sbin/sshd -f "$dir/sshd_config" -E "$dir/sshd.log"
  for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
  printf 'export %s\n' "VIIS_TEST_SSH_HOST=127.0.0.1" "VIIS_TEST_SSH_PORT=$port" \
    "VIIS_TEST_SSH_USER=$user" "VIIS_TEST_SSH_PASSWORD=$password" \
    "VIIS_TEST_SSH_ROOT_KEYS=$dir/root_authorized_keys" | tee "$dir/env"
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
