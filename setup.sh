#!/usr/bin/env bash
# Setup of a Debian machine for MelleVik: packages, the Firebird server and the Host's database,
# the test certificate. Run as root from the repository root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")"

need=""
for p in mono-complete xvfb firebird3.0-server poppler-utils fonts-dejavu-core locales; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

# pt-BR locale: the Host and the monitor run under LANG=pt_BR.UTF-8 (console text in UTF-8)
locale -a | grep -qx pt_BR.utf8 || localedef -i pt_BR -f UTF-8 pt_BR.UTF-8

# Firebird server and the Host's database (schema and seed data)
bash MelleVik.Infraestrutura.Persistencia/sql/criar-banco.sh

# Test A1 certificate of the seed emitter, in Mono's certificate store
bash stubs/Certificado/criar-certificado.sh
