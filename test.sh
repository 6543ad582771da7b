#!/usr/bin/env bash
# Builds all parts and runs all the tests: setup.sh first installs what is missing and gets
# MariaDB and the databases ready; the Windows Forms tests run under xvfb-run.
set -e
cd "$(dirname "$0")"
bash setup.sh
dotnet build LFSExternal.slnx
xvfb-run -a dotnet test LFSExternal.slnx --no-build
