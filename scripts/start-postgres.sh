#!/usr/bin/env bash
# Starts the local PostgreSQL 15 that stands in for SQL Server (tests and example).
# Installs Debian's postgresql if missing, starts cluster 15/main, sets the postgres role's password.
set -euo pipefail
if [ ! -x /usr/lib/postgresql/15/bin/postgres ] || ! command -v pg_ctlcluster >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if [ ! -d /etc/postgresql/15/main ]; then
    pg_createcluster 15 main >/dev/null
fi
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
for _ in $(seq 1 30); do
    pg_isready -h localhost -q && break
    sleep 1
done
su postgres -c "psql -q -c \"ALTER ROLE postgres PASSWORD 'postgres';\""
