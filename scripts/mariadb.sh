# Starts a throw-away MariaDB for smGetAuthorization: on 127.0.0.1 (a free port), its data in a temporary
# folder, a user with a password, the schema example_authorization.sql (beside MySQL.cs) loaded.
# Source it (". scripts/mariadb.sh"): it exports SMARTSM_MARIADB_ADDRESS, _PORT, _USER and _PASSWORD, and
# defines smartsm_mariadb_stop, which stops that server and removes its folder.
smartsm_db=$(mktemp -d)
smartsm_me=$(id -un)
smartsm_sql="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)/projects/SmartSMStyle26/VellaVo/ACADTools/example_authorization.sql"
PATH="$PATH:/usr/sbin"
export SMARTSM_MARIADB_ADDRESS=127.0.0.1 SMARTSM_MARIADB_USER=smartsm SMARTSM_MARIADB_PASSWORD=smartsm-pw
export SMARTSM_MARIADB_PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')

smartsm_mariadb_stop() {
    kill "${smartsm_mariadb_pid:-}" 2>/dev/null && wait "$smartsm_mariadb_pid" 2>/dev/null
    rm -rf "$smartsm_db"
}

mariadb-install-db --no-defaults --user="$smartsm_me" --datadir="$smartsm_db/data" --skip-test-db >"$smartsm_db/log" 2>&1
mariadbd --no-defaults --user="$smartsm_me" --datadir="$smartsm_db/data" --socket="$smartsm_db/socket" \
    --pid-file="$smartsm_db/pid" --bind-address=127.0.0.1 --port="$SMARTSM_MARIADB_PORT" --skip-name-resolve >>"$smartsm_db/log" 2>&1 &
smartsm_mariadb_pid=$!
for _ in $(seq 150); do
    mariadb --no-defaults --socket="$smartsm_db/socket" -u "$smartsm_me" -e "SELECT 1" >/dev/null 2>&1 && break
    sleep 0.2
done
mariadb --no-defaults --socket="$smartsm_db/socket" -u "$smartsm_me" <"$smartsm_sql"
mariadb --no-defaults --socket="$smartsm_db/socket" -u "$smartsm_me" -e "CREATE USER '$SMARTSM_MARIADB_USER'@'127.0.0.1' IDENTIFIED BY '$SMARTSM_MARIADB_PASSWORD';
    GRANT SELECT, INSERT ON example_authorization.* TO '$SMARTSM_MARIADB_USER'@'127.0.0.1';"
echo "MariaDB on $SMARTSM_MARIADB_ADDRESS:$SMARTSM_MARIADB_PORT, user $SMARTSM_MARIADB_USER, password $SMARTSM_MARIADB_PASSWORD (data in $smartsm_db)"
