# Sourced by the README's commands (. stubs/iniciar.sh): builds and starts the stand-in
# (stubs/Servidor.cs) in the background when it is not running yet, trusts its CA for these runs
# only (a private XDG_CONFIG_HOME) and exports the settings that point the code at it.
teStubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export SERVIDOR_PORTA="${SERVIDOR_PORTA:-18080}"
export SERVIDOR_UTILIZADOR="${SERVIDOR_UTILIZADOR:-teste}"
export SERVIDOR_CHAVE="${SERVIDOR_CHAVE:-chave-de-teste}"
export XDG_CONFIG_HOME="$teStubs/.estado"
export MONO_IOMAP=all

if ! (exec 3<>"/dev/tcp/127.0.0.1/$SERVIDOR_PORTA") 2>/dev/null; then
    mkdir -p "$XDG_CONFIG_HOME"
    cert-sync --quiet --user "$teStubs/ca.pem" >/dev/null
    dotnet build "$teStubs/Servidor.csproj" -v q -nologo >/dev/null || return 1
    nohup mono "$teStubs/bin/Debug/net48/Servidor.exe" "$SERVIDOR_PORTA" "$SERVIDOR_UTILIZADOR" "$SERVIDOR_CHAVE" "$teStubs/servidor.pfx" servidor > "$XDG_CONFIG_HOME/servidor.log" 2>&1 &
    echo $! > "$XDG_CONFIG_HOME/servidor.pid"
    for inI in $(seq 50); do
        (exec 3<>"/dev/tcp/127.0.0.1/$SERVIDOR_PORTA") 2>/dev/null && break
        sleep 0.2
    done
fi
# Exported after the build, so that NuGet's restore does not go through the stand-in.
export http_proxy="http://127.0.0.1:$SERVIDOR_PORTA"
