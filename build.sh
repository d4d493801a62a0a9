#!/usr/bin/env bash
# Builds both parts, their stand-ins and the example, then runs every test.
set -euo pipefail
cd "$(dirname "$0")"

for project in \
    002_SdaMinClient/src/SdaMinClient.csproj \
    002_SdaMinClient/stubs/System.Management/System.Management.csproj \
    002_SdaMinClient/stubs/SdaServer/SdaServer.csproj \
    002_SdaMinClient/tests/SdaMinClient.Tests/SdaMinClient.Tests.csproj \
    001_PrinterExtensionDesktop/stubs/Monotype.PrinterExtension/Monotype.PrinterExtension.csproj \
    001_PrinterExtensionDesktop/src/PrinterExtensionDesktop.csproj \
    001_PrinterExtensionDesktop/example/PrintPreferencesExample.csproj \
    001_PrinterExtensionDesktop/tests/PrinterExtensionDesktop.Tests/PrinterExtensionDesktop.Tests.csproj; do
  dotnet build "$project"
done

# The wintrust.dll stand-in, beside each SdaMinClient.exe that runs.
for dir in 002_SdaMinClient/src/bin/Debug/net48 002_SdaMinClient/tests/SdaMinClient.Tests/bin/Debug/net48; do
  gcc -shared -fPIC -O2 -o "$dir/libwintrust.so" 002_SdaMinClient/stubs/wintrust/wintrust.c
done

dotnet test 002_SdaMinClient/tests/SdaMinClient.Tests/SdaMinClient.Tests.csproj --no-build
dotnet test 001_PrinterExtensionDesktop/tests/PrinterExtensionDesktop.Tests/PrinterExtensionDesktop.Tests.csproj --no-build
