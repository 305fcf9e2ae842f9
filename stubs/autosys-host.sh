#!/bin/bash
# Stand-in Autosys host, run as root (Autosys and dzdo can't be had here): installs Debian's OpenSSH
# server and sudo, makes the login and owner accounts, installs the stand-in commands dzdo, sendevent
# and autorep, defines the jobs and starts sshd on 127.0.0.1:22 unless it already listens. It can run again.
set -e
here=$(cd "$(dirname "$0")" && pwd)
store=/var/lib/autosys-standin
dpkg -s openssh-server sudo >/dev/null 2>&1 ||
  { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q openssh-server sudo; }
for u in autouser jobowner; do id "$u" >/dev/null 2>&1 || useradd -m -s /bin/bash "$u"; done
echo 'autouser:Autos-pass1' | chpasswd
printf 'Defaults:autouser lecture=never\nautouser ALL=(ALL) ALL\n' > /etc/sudoers.d/autosys-standin
chmod 440 /etc/sudoers.d/autosys-standin
install -m 755 "$here/dzdo" "$here/sendevent" "$here/autorep" /usr/local/bin/
install -d -o jobowner -g jobowner "$store"
job() { echo "$2" > "$store/$1.cmd"; echo 'IN|-----|-----' > "$store/$1.state"; chown jobowner: "$store/$1".*; }
job good_job 'sleep 3'
job fail_job 'sleep 2; exit 1'
job idle_job 'true'
printf 'ListenAddress 127.0.0.1\nPasswordAuthentication yes\n' > /etc/ssh/sshd_config.d/autosys-standin.conf
if ! (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null; then
  mkdir -p /run/sshd && ssh-keygen -A && /usr/sbin/sshd
fi
