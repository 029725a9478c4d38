#!/usr/bin/env bash
# The start: builds, publishes the stand-in game to the stand-in CDN and to the player's StreamingAssets,
# starts the stand-in CDN and APM server (stubs/cdn_server.py) on loopback and runs the player under Mono
# with that server as its HTTP proxy. Arguments go to the player, e.g. InitPlatform.IsCDNDebug=true.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run
for project in stubs/Player/Player.csproj stubs/Game/Game.csproj; do
    dotnet build "$project" -nologo > run/build.log || { cat run/build.log; exit 1; }
done

player=stubs/Player/bin/Debug/net48
game=stubs/Game/bin/Debug/net48/Game.dll
md5=$(md5sum "$game" | cut -d' ' -f1)
# EXAMINE_VERSION=5.5.4 adds that third line to version: the version of the build under examination.
for cdn in run/cdn/cdn.example/1/android_cn/release_android-5-5-5 \
        run/cdn/cdn-test.example/beta/android_cn/release_android-5-5-5_Examine; do
    rm -rf "$cdn"
    mkdir -p "$cdn"
    cp "$game" "$cdn/$md5"
    printf '%s\n%s%s' "$md5" $(( ($(stat -c %s "$game") + 1023) / 1024 )) "${EXAMINE_VERSION:+$'\n'$EXAMINE_VERSION}" > "$cdn/version"
done
rm -rf "$player/StreamingAssets"
mkdir -p "$player/StreamingAssets"
cp "$game" "$player/StreamingAssets/$md5"
printf '%s' "$md5" > "$player/StreamingAssets/dllversion"

exec 3< <(exec python3 stubs/cdn_server.py run/cdn 2>> run/cdn.log)
server=$!
trap 'kill $server 2>/dev/null' EXIT
read -r port <&3
http_proxy=http://127.0.0.1:$port mono "$player/Player.exe" "$@"
