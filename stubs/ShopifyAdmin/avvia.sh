#!/usr/bin/env bash
# Avvia il sostituto della Admin API di Shopify su https://127.0.0.1:443 (localhost e negozio-prova.example).
# Uso: bash stubs/ShopifyAdmin/avvia.sh [file dati] [token]     Ferma: bash stubs/ShopifyAdmin/avvia.sh stop
# Crea una CA e un certificato (mai nel repository), li rende fidati per il sistema e per Mono
# (ca-certificates-mono) e mappa negozio-prova.example su 127.0.0.1 in /etc/hosts.
set -e
qui=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/shopify-stub
if [ "$1" = stop ]; then
  [ -f $dir/pid ] && kill "$(cat $dir/pid)" 2>/dev/null; rm -f $dir/pid; exit 0
fi
dati=$(realpath "${1:-$qui/negozio.json}")
token=${2:-SHOPIFY_ACCESS_TOKEN}
mkdir -p $dir
if [ ! -f /usr/local/share/ca-certificates/negozio-prova-ca.crt ] || [ ! -f $dir/key.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=Negozio prova CA" -keyout $dir/ca.key -out $dir/ca.pem 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout $dir/key.pem -out $dir/cert.csr 2>/dev/null
  printf 'subjectAltName=DNS:localhost,DNS:negozio-prova.example\nextendedKeyUsage=serverAuth\n' > $dir/ext
  openssl x509 -req -in $dir/cert.csr -CA $dir/ca.pem -CAkey $dir/ca.key -CAcreateserial -days 30 -extfile $dir/ext -out $dir/cert.pem 2>/dev/null
  cp $dir/ca.pem /usr/local/share/ca-certificates/negozio-prova-ca.crt
  update-ca-certificates >/dev/null
fi
grep -q negozio-prova.example /etc/hosts || echo "127.0.0.1 negozio-prova.example" >> /etc/hosts
bash "$0" stop
dotnet build "$qui" -v q -nologo -o $dir/bin >/dev/null
nohup dotnet $dir/bin/ShopifyAdmin.dll "$dati" "$token" $dir/cert.pem $dir/key.pem > $dir/log 2>&1 &
echo $! > $dir/pid
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0; sleep 0.2; done
cat $dir/log; exit 1
