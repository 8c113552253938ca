#!/usr/bin/env bash
# Starts Opkraevningstjek on this machine: builds if needed, starts the stand-ins for the SQL Server,
# the sign-in server, the host application and the printer on 127.0.0.1, writes the database profile the program
# reads (HKCU\Software\Valdafen System Design\<DbId>, Mono's registry) pointing at them, and runs the
# program under Mono (under a virtual display when there is none). Arguments go to the program.
set -euo pipefail
cd "$(dirname "$0")"
DBID=${DBID:-Drift}
SQL_PORT=${SQL_PORT:-14330} SIGNIN_PORT=${SIGNIN_PORT:-14331} HOST_PORT=${HOST_PORT:-14332} PRINTER_PORT=${PRINTER_PORT:-14333}
PRINT_JOBS=${PRINT_JOBS:-/tmp/opkraevningstjek-print-jobs}
DB_USER=opkr DB_PASSWORD=${DB_PASSWORD:-Opkr-stand-in1}
LOGIN_USER=${LOGIN_USER:-JENS} LOGIN_PASSWORD=${LOGIN_PASSWORD:-hemmelig}

[ -f 004_Opkraevningstjek/bin/Debug/Opkraevningstjek.exe ] || dotnet build Opkraevningstjek.slnx
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono stubs/SqlServer/bin/Debug/SqlServerStandIn.exe --port "$SQL_PORT" --database Bolig --user "$DB_USER" --password "$DB_PASSWORD" &
mono stubs/SignIn/bin/Debug/SignInStandIn.exe --port "$SIGNIN_PORT" --user "$LOGIN_USER" --password "$LOGIN_PASSWORD" &
mono stubs/BririZaHost/bin/Debug/BririZaHost.exe "$HOST_PORT" &
mono stubs/Printer/bin/Debug/PrinterStandIn.exe --port "$PRINTER_PORT" --folder "$PRINT_JOBS" &
for port in "$SQL_PORT" "$SIGNIN_PORT" "$HOST_PORT" "$PRINTER_PORT"; do
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.5; done
done

csharp -e "using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Valdafen System Design\\$DBID\")) {
  k.SetValue(\"DBSERVER\", \"127.0.0.1,$SQL_PORT\"); k.SetValue(\"DBNAME\", \"Bolig\"); k.SetValue(\"DBUSERID\", \"$DB_USER\");
  k.SetValue(\"DBPASSWORD\", System.Convert.ToBase64String(System.Text.Encoding.GetEncoding(1252).GetBytes(\"$DB_PASSWORD\")).TrimEnd('='));
  k.SetValue(\"SERVERADDRESS\", \"http://127.0.0.1:$SIGNIN_PORT\"); }"

export BRIRIZA_HOST_PORT=$HOST_PORT CUPS_SERVER=127.0.0.1:$PRINTER_PORT
run=(mono 004_Opkraevningstjek/bin/Debug/Opkraevningstjek.exe "dbid=$DBID" "$@")
if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
