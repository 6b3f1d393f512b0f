#!/usr/bin/env bash
# Compila la soluzione, avvia il sostituto della Admin API di Shopify ed esegue i test con Mono sotto Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build OrdiniShopify.slnx -nologo -v q
bash stubs/ShopifyAdmin/avvia.sh
trap 'bash stubs/ShopifyAdmin/avvia.sh stop' EXIT
pacchetti=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
timeout 900 xvfb-run -a mono "$pacchetti/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" test/bin/Debug/net48/Test.dll -noshadow
