#!/bin/sh
# Stand-in for the Active Directory domain controller: starts Debian's OpenLDAP server on
# 127.0.0.1 port 389 with a fresh database from seed.ldif, stopping the one it started before.
set -e
cd "$(dirname "$0")"
run=/tmp/adhelp-dc
if [ -f $run/slapd.pid ]
then
	pid=$(cat $run/slapd.pid)
	kill $pid 2>/dev/null || true
	while kill -0 $pid 2>/dev/null; do sleep 0.1; done
fi
rm -rf $run
mkdir -p $run
slapadd -f slapd.conf -l seed.ldif
slapd -f slapd.conf -h ldap://127.0.0.1:389/
