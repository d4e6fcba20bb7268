#!/usr/bin/env bash
# Stand-in for an ICP-Brasil A1 certificate: a test root CA and an A1 certificate of the seed emitter
# (CNPJ in the subject), made with openssl: the CA goes into Mono's trusted roots (so X509Store
# lookups with validOnly=true accept the chain), the A1 with its private key into the current
# user's My store. Run as root, as the user that runs the Host and the tests. Safe to run again:
# nothing is done when the A1 is already in My.
set -euo pipefail

NOME="MELLEVIK EMISSOR DE TESTE LTDA"
CNPJ="11222333000181"
SENHA="mellevik"

if certmgr -list -c My 2>/dev/null | grep "$CNPJ" >/dev/null; then
  echo "Certificado de teste ($NOME:$CNPJ) ja esta no repositorio My."
  exit 0
fi

dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
cd "$dir"

cat > ca.cnf <<CNF
[req]
distinguished_name = dn
prompt = no
x509_extensions = v3_ca
[dn]
C = BR
O = ICP-Brasil
OU = MelleVik Teste
CN = MelleVik AC Raiz de Teste
[v3_ca]
basicConstraints = critical, CA:TRUE
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
CNF

cat > a1.cnf <<CNF
[req]
distinguished_name = dn
prompt = no
[dn]
C = BR
O = ICP-Brasil
OU = Certificado PJ A1
CN = $NOME:$CNPJ
[v3_a1]
basicConstraints = critical, CA:FALSE
keyUsage = critical, digitalSignature, nonRepudiation, keyEncipherment
extendedKeyUsage = clientAuth, emailProtection
authorityKeyIdentifier = keyid
subjectKeyIdentifier = hash
CNF

openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt -config ca.cnf 2>/dev/null
# Mono hands the key to BoringSSL with d, dp, dq and qinv at full length (256, 128 bytes); one that
# starts with a zero byte is refused there and the certificate then has no private key: draw again.
until [ -f a1.key ] && openssl rsa -in a1.key -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER \
    | awk '/INTEGER/ { n++; sub(/.*l= */, ""); l = $1 + 0; if ((n == 4 && l < 256) || (n >= 7 && l < 128)) ruim = 1 } END { exit ruim }'; do
  openssl genrsa -out a1.key 2048 2>/dev/null
done
openssl req -new -key a1.key -sha256 -out a1.csr -config a1.cnf 2>/dev/null
openssl x509 -req -in a1.csr -CA ca.crt -CAkey ca.key -CAcreateserial -sha256 -days 1825 \
  -extfile a1.cnf -extensions v3_a1 -out a1.crt 2>/dev/null
# PKCS#12 with 3DES/SHA1, the algorithms Mono reads (newer openssl defaults to AES).
openssl pkcs12 -export -inkey a1.key -in a1.crt -certfile ca.crt -name "$NOME:$CNPJ" \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:"$SENHA" -out a1.pfx

# X509Certificate2.Verify (used by Find with validOnly=true) checks the chain against the roots of
# Mono's BoringSSL store, one PEM file per subject hash.
raizes=/usr/share/.mono/new-certs/Trust
mkdir -p "$raizes"
cp ca.crt "$raizes/$(openssl x509 -subject_hash -noout -in ca.crt).0"
# certmgr -importKey stores only the key pair; the certificate goes in with -add.
certmgr -add -c My a1.crt >/dev/null
certmgr -importKey -c -p "$SENHA" My a1.pfx >/dev/null
echo "Certificado de teste importado: CN=$NOME:$CNPJ"
