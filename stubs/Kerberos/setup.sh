#!/usr/bin/env bash
# Stand-in for the Windows domain sign-in that /WIN_AUTH relies on: a local Kerberos realm on
# 127.0.0.1 (Debian's krb5-kdc, krb5-admin-server, krb5-user). It makes the realm, the user
# principal aporuser (password AporPass1) whose ticket it takes with kinit, the service principal
# MSSQLSvc/localhost:PORT that SqlClient asks for, and the stand-in SQL Server's keytab. The
# stand-in then works as the PostgreSQL role of the principal's user name, which it reaches through
# PostgreSQL's local socket by a peer map kept to that role.
# Usage, as root after stubs/SqlServer/setup.sql: bash stubs/Kerberos/setup.sh [PORT]
#   then start the stand-in with KRB5_KTNAME=/etc/tds-standin.keytab.
set -eu
port=${1:-14330}
realm=WIZ.TEST
user=aporuser
password=AporPass1
keytab=/etc/tds-standin.keytab

cat > /etc/krb5.conf <<CONF
[libdefaults]
    default_realm = $realm
    dns_lookup_realm = false
    dns_lookup_kdc = false
    rdns = false
    dns_canonicalize_hostname = false
[realms]
    $realm = {
        kdc = 127.0.0.1
        admin_server = 127.0.0.1
    }
[domain_realm]
    localhost = $realm
CONF
mkdir -p /etc/krb5kdc /var/lib/krb5kdc
cat > /etc/krb5kdc/kdc.conf <<CONF
[kdcdefaults]
    kdc_ports = 88
    kdc_tcp_ports = 88
[realms]
    $realm = {
        database_name = /var/lib/krb5kdc/principal
        key_stash_file = /etc/krb5kdc/stash.$realm
        acl_file = /etc/krb5kdc/kadm5.acl
        supported_enctypes = aes256-cts-hmac-sha1-96:normal aes128-cts-hmac-sha1-96:normal
    }
CONF
touch /etc/krb5kdc/kadm5.acl

pkill -x krb5kdc || true
kdb5_util destroy -f -r $realm >/dev/null 2>&1 || true
kdb5_util create -s -r $realm -P "$(head -c 24 /dev/urandom | base64)" >/dev/null
krb5kdc
kadmin.local -q "addprinc -pw $password $user" >/dev/null 2>&1
kadmin.local -q "addprinc -randkey MSSQLSvc/localhost:$port" >/dev/null 2>&1
rm -f $keytab
kadmin.local -q "ktadd -k $keytab MSSQLSvc/localhost:$port" >/dev/null
echo "$password" | kinit $user >/dev/null

# PostgreSQL: the user running the stand-in may log in over the local socket as that role only.
hba=$(runuser -u postgres -- psql -Atc 'SHOW hba_file')
ident=$(runuser -u postgres -- psql -Atc 'SHOW ident_file')
sed -i '/tds_sspi/d' "$hba" "$ident"
sed -i "0,/^local/s//local   all             $user                                peer map=tds_sspi\n&/" "$hba"
echo "tds_sspi        $(id -un)                    $user" >> "$ident"
runuser -u postgres -- psql -qc 'SELECT pg_reload_conf()' >/dev/null
