#!/usr/bin/env bash
# Installs, builds and starts the back office, then runs the tests against it.
set -e
cd "$(dirname "$0")/.."
bash scripts/start.sh
dotnet test tests/Site.Tests --nologo -v q
