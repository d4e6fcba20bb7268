#!/usr/bin/env bash
# Cria o banco Firebird do Host: inicia o servidor se preciso, cria o banco e o usuário, carrega o
# esquema (uma vez) e depois cada sql/seed-*.sql. Rodar como root; pode ser rodado de novo.
set -euo pipefail
cd "$(dirname "$0")"

BANCO=/var/lib/firebird/3.0/data/mellevik.fdb
USUARIO=MELLEVIK
SENHA=mellevik
ISQL=isql-fb

# Senha do SYSDBA que o Debian gravou na instalação.
# shellcheck disable=SC1091
. /etc/firebird/3.0/SYSDBA.password
SYSDBA_SENHA="$ISC_PASSWORD"
unset ISC_USER ISC_PASSWORD

servidor_no_ar() {
  (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null
}

if ! servidor_no_ar; then
  if ! pgrep -x fbguard >/dev/null; then
    su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon -forever"
  fi
  for _ in $(seq 1 60); do
    servidor_no_ar && break
    sleep 0.5
  done
  servidor_no_ar || { echo "Firebird não respondeu na porta 3050" >&2; exit 1; }
fi

sysdba() { "$ISQL" -q -user SYSDBA -password "$SYSDBA_SENHA" "$@"; }

# O banco é criado pelo SYSDBA; o usuário do Host recebe direitos sobre cada tabela e generator.
if [ ! -f "$BANCO" ]; then
  printf "CREATE DATABASE '127.0.0.1:%s' USER 'SYSDBA' PASSWORD '%s' DEFAULT CHARACTER SET UTF8;\nCOMMIT;\n" \
    "$BANCO" "$SYSDBA_SENHA" | "$ISQL" -q
fi
printf "CREATE OR ALTER USER %s PASSWORD '%s';\nCOMMIT;\n" "$USUARIO" "$SENHA" | sysdba "127.0.0.1:$BANCO"

existe_emitente=$(printf "SET HEADING OFF;\nSELECT COUNT(*) FROM RDB\$RELATIONS WHERE RDB\$RELATION_NAME = 'EMITENTE';\n" | sysdba "127.0.0.1:$BANCO" | tr -d '[:space:]')
if [ "$existe_emitente" = "0" ]; then
  sysdba -bail -i schema-firebird.sql "127.0.0.1:$BANCO"
  echo "esquema carregado em $BANCO"
fi

sysdba "127.0.0.1:$BANCO" <<SQL
SET TERM ^;
EXECUTE BLOCK AS
  DECLARE nome VARCHAR(63);
BEGIN
  FOR SELECT TRIM(RDB\$RELATION_NAME) FROM RDB\$RELATIONS WHERE COALESCE(RDB\$SYSTEM_FLAG, 0) = 0 INTO :nome DO
    EXECUTE STATEMENT 'GRANT ALL ON "' || nome || '" TO $USUARIO';
  FOR SELECT TRIM(RDB\$GENERATOR_NAME) FROM RDB\$GENERATORS WHERE COALESCE(RDB\$SYSTEM_FLAG, 0) = 0 INTO :nome DO
    EXECUTE STATEMENT 'GRANT USAGE ON SEQUENCE "' || nome || '" TO $USUARIO';
END^
SET TERM ;^
COMMIT;
SQL

for semente in seed-*.sql; do
  [ -e "$semente" ] || continue
  sysdba -bail -i "$semente" "127.0.0.1:$BANCO"
  echo "carregado $semente"
done
