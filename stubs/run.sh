#!/usr/bin/env bash
# Starts the scanner here against the registrar stand-in (stubs/DomainApi) on loopback.
# The program runs in the current directory, so cz/ and bcz/ are made there.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
port=5080
dotnet build "$root/src" -nologo -v q -clp:ErrorsOnly
dotnet build "$root/stubs/DomainApi" -nologo -v q -clp:ErrorsOnly
dotnet "$root/stubs/DomainApi/bin/Debug/net10.0/DomainApi.dll" "http://127.0.0.1:$port/" &
api=$!
trap 'kill $api' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do kill -0 $api; sleep 0.2; done
config="$root/src/bin/Debug/net10.0/Program.dll.config"
sed -i "/key=\"ApiUrl\"/s#value=\"[a-z]*://[^/]*/#value=\"http://127.0.0.1:$port/#" "$config"
# 程序从控制台第一行起写状态行
[ -t 1 ] && clear
dotnet "$root/src/bin/Debug/net10.0/Program.dll"
