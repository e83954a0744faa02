#!/usr/bin/env bash
# Builds everything and runs all tests against the local PostgreSQL (started here).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start-postgres.sh
dotnet test GALREVAN.SWarehouse.sln
