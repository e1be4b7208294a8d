#!/usr/bin/env bash
# Stand-in for the cloud's MQTT broker: Debian's mosquitto with a TLS listener on 127.0.0.1. Its
# certificate is made now, signed by a throwaway CA in DIR (DIR/ca.crt is the one a run trusts:
# GALSAREL_MQTT_CA); the users and their passwords are the arguments after the port.
# Usage: broker.sh DIR PORT USER:PASSWORD...
set -euo pipefail
command -v mosquitto >/dev/null || { echo "broker.sh: mosquitto is needed (apt-get install -y mosquitto openssl)" >&2; exit 1; }
dir=$1 port=$2
shift 2
mkdir -p "$dir"
cd "$dir"
dir=$PWD
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=Galsarel-test-CA -keyout ca.key -out ca.crt 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=IP:127.0.0.1,DNS:localhost\n' > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 2 -extfile server.ext -out server.crt 2>/dev/null
: > passwd
for account in "$@"; do
    mosquitto_passwd -b passwd "${account%%:*}" "${account#*:}"
done
cat > mosquitto.conf <<CONF
user $(id -un)
listener $port 127.0.0.1
cafile $dir/ca.crt
certfile $dir/server.crt
keyfile $dir/server.key
password_file $dir/passwd
allow_anonymous false
CONF
exec mosquitto -c mosquitto.conf
