#!/usr/bin/env bash
# Start of the Host under Mono with the loopback stand-ins it calls: SEFAZ (18090), NFS-e (18091-18095),
# SMTP sink (18025). Builds what it runs. Ctrl-C stops the Host (the stop goes to LogGerenciador) and the
# stand-ins.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all   # the code's backslash paths (hibernate.cfg.xml, LogGerenciador)

construir() { dotnet build "$1" -v q -nologo >/dev/null || { echo "falha ao compilar $1" >&2; exit 1; }; }

substitutos=()
trap '[ ${#substitutos[@]} -eq 0 ] || kill "${substitutos[@]}" 2>/dev/null || true' EXIT
for s in Sefaz/SefazStub NFSe/NFSeStub Smtp/SmtpStub; do
  construir "stubs/$s.csproj"
  mono "stubs/$(dirname $s)/bin/Debug/$(basename $s).exe" &
  substitutos+=($!)
done

construir MelleVik.Aplicacao.HostWCF/MelleVik.Aplicacao.HostWCF.csproj
# pt-BR, as on the Host's machines: the report code reads amounts with a comma as decimal separator
LANG=pt_BR.UTF-8 mono MelleVik.Aplicacao.HostWCF/bin/Debug/MelleVik.Aplicacao.HostWCF.exe
