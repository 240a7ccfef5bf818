#!/usr/bin/env bash
# Stand-in for the Active Directory domain: an MIT Kerberos realm in DIR, from Debian's krb5-kdc,
# krb5-admin-server (kadmin.local) and krb5-user (kinit). It writes krb5.conf and kdc.conf with a KDC
# on a loopback port and no DNS lookups, adds a user principal with a password and HTTP/localhost in
# a keytab, starts the KDC, and prints the exports for the gateway and the kinit line for the user.
# Usage: stubs/kerberos-realm.sh DIR [PORT]   (DIR new or empty; PORT 8888 unless given)
set -euo pipefail
PATH="$PATH:/usr/sbin"
mkdir -p "$1"
dir=$(cd "$1" && pwd)
port=${2:-8888}
realm=GATEWAY.TEST
user=alice
password=alice-password

cat > "$dir/krb5.conf" <<CONF
[libdefaults]
    default_realm = $realm
    dns_lookup_kdc = false
    dns_lookup_realm = false
    dns_canonicalize_hostname = false
    rdns = false
[realms]
    $realm = {
        kdc = 127.0.0.1:$port
    }
[domain_realm]
    localhost = $realm
CONF

cat > "$dir/kdc.conf" <<CONF
[kdcdefaults]
    kdc_listen = 127.0.0.1:$port
    kdc_tcp_listen = 127.0.0.1:$port
[realms]
    $realm = {
        database_name = $dir/principal
        key_stash_file = $dir/stash
        acl_file = $dir/kadm5.acl
    }
[logging]
    kdc = FILE:$dir/kdc.log
CONF

export KRB5_CONFIG="$dir/krb5.conf" KRB5_KDC_PROFILE="$dir/kdc.conf"
kdb5_util create -s -r "$realm" -P "$(head -c 24 /dev/urandom | base64)" >/dev/null
kadmin.local -r "$realm" -q "addprinc -pw $password $user" >/dev/null
kadmin.local -r "$realm" -q "addprinc -randkey HTTP/localhost" >/dev/null
kadmin.local -r "$realm" -q "ktadd -k $dir/http.keytab HTTP/localhost" >/dev/null
krb5kdc -P "$dir/kdc.pid"

echo "export KRB5_CONFIG=$dir/krb5.conf"
echo "export KRB5_KTNAME=$dir/http.keytab"
echo "echo $password | kinit $user@$realm"
