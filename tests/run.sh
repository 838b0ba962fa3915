#!/usr/bin/env bash
# Builds the service, starts it in a scratch folder and calls it.
set -u
dir=$(mktemp -d)
dotnet build "$(dirname "$0")/../src" -o "$dir/app" || exit 1
mkdir "$dir/site" && cd "$dir/site" || exit 1
printf '<p>Hej</p>' > mall.html
echo hemligt > ../hemlig.html
mkfifo ../in
timeout 120 dotnet ../app/MailJet.dll < ../in > ../out.log &
exec 3> ../in
for i in $(seq 100); do grep -q Running ../out.log && break; sleep 0.2; done

pass=0 fail=0
expect() { if "${@:2}"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
answers() { [[ $(curl -s -w ' %{http_code}' "${@:2}") == *"$1"* ]]; }
api=http://localhost:12345/api
unread='{"messages":"Kunde inte läsa filen"} 500'
mail='{"toMail":"bo@example.com","subject":"Hej Bo"}'

expect "template" answers '{"html":"<p>Hej</p>"} 200' $api/template/mall.html
expect "missing template" answers "$unread" $api/template/saknas.html
expect "template outside the folder" answers "$unread" $api/template/..%2Fhemlig.html
expect "mail" answers '{"statusCode":200,' -d "$mail" $api/mailjet
expect "mail printed" grep -qz '"bo@example.com".*"Hej Bo"' ../out.log
expect "invalid address" answers '{"statusCode":400,"statusMessage":"\"bo\" is not a valid' -d '{"toMail":"bo"}' $api/mailjet
exec 3>&-
expect "stops when its input closes" wait $!
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
