#!/bin/bash
# Builds the program and the conversion-service stand-in, starts the stand-in on 127.0.0.1:8000
# and the program under Mono, pointed at it; the stand-in stops when the program ends.
# The program keeps config.xml (and reads object.xml and SourceFile\) in the folder it is started from.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
dotnet build -v q "$ROOT/src/ObvaLor.csproj"
dotnet build -v q "$ROOT/stubs/ConvService/ConvService.csproj"
mono "$ROOT/stubs/ConvService/bin/Debug/net48/ConvService.exe" 8000 "$ROOT/stubs/ConvService/data" &
STUB=$!
trap 'kill $STUB' EXIT
sleep 1
PATH="$ROOT/stubs/explorer:$PATH" OBVALOR_IP=http://127.0.0.1:8000 MONO_IOMAP=all mono "$ROOT/src/bin/Debug/net48/ObvaLor.exe"
