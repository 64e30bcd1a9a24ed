#!/bin/sh
# Builds everything (stand-ins included) and runs the tests under Mono, inside Xvfb for the forms.
set -e
cd "$(dirname "$0")/.."
dotnet build IxmeZo.slnx -nologo -v:q
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)
# Mono keeps one registry per process: the in-process tests get a temp one, not the machine's.
export MONO_REGISTRY_PATH="$(mktemp -d)"
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT
MONO_IOMAP=all xvfb-run -a mono "$runner/xunit.console.exe" out/tests/IxmeZo.Tests.dll -noappdomain -parallel none "$@"
