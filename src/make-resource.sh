#!/bin/sh
# Makes the C# Resource class from Resources/ with Android's aapt, as Xamarin.Android's build does:
# file names are lower-cased for aapt and keep their own case in Resource.
# Usage: make-resource.sh OUTDIR
set -e
out=$1
rm -rf "$out" && mkdir -p "$out/res" && cp -r Resources/* "$out/res/"
: > "$out/names.sed"
for f in "$out"/res/*/*.xml; do
  n=$(basename "$f" .xml); l=$(echo "$n" | tr A-Z a-z)
  if [ "$n" != "$l" ]; then mv "$f" "$(dirname "$f")/$l.xml"; echo "s/ $l=/ $n=/" >> "$out/names.sed"; fi
done
aapt package -f -m -J "$out" -M AndroidManifest.xml -S "$out/res" -I /usr/share/android-framework-res/framework-res.apk
find "$out" -name R.java | xargs sed -f "$out/names.sed" -e '/^package /d' \
  -e 's/^public final class R {/namespace TalvoLin.Droid { public partial class Resource {/' \
  -e 's/public static final class \(.\)/public static class \u\1/' -e 's/public static final int /public const int /' > "$out/Resource.designer.cs"
echo '}' >> "$out/Resource.designer.cs"
