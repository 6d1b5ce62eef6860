#!/bin/bash
# Spusti webovou sluzbu WsDMS v Apache 2 (mod_ssl, mod_mono) na https://127.0.0.1:$WSDMS_PORT/WsDms.asmx
# Pouziti: ./start.sh [konfiguracni soubor]   (bez nej ukazkova konfigurace); Ctrl-C zastavi
set -e
cd "$(dirname "$0")"
PORT="${WSDMS_PORT:-8443}"
RUN=/var/lib/wsdms
mkdir -p "$RUN/apache"
if [ -n "$1" ]; then
    CONFIG="$(realpath "$1")"
else
    CONFIG="$RUN/wsdms.config"
    [ -f "$CONFIG" ] || cp src/Telvovio.WsDms.Server/wsdms.config "$CONFIG"
fi

dotnet build src/Telvovio.WsDms.Server/Telvovio.WsDms.Server.csproj -nologo -v q
rm -rf "$RUN/www" && mkdir -p "$RUN/www"
cp -r src/Telvovio.WsDms.Server/WsDms.asmx src/Telvovio.WsDms.Server/Web.config src/Telvovio.WsDms.Server/bin "$RUN/www/"

# slozky z konfigurace, zapisovatelne pro www-data
python3 - "$CONFIG" <<'PY' | while read -r DIR; do mkdir -p "$DIR" && chown -R www-data:www-data "$DIR"; done
import sys, os, xml.etree.ElementTree as et
root = et.parse(sys.argv[1]).getroot()
main = root.find("Main")
for key in ("RootPath", "MetadataPath", "TracePath"):
    print(main.findtext(key, ""))
print("\n".join((main.findtext("MessageConsumers", "") or "").split(";")))
for user in root.findall("User"):
    home = user.findtext("UserRootPath", "")
    print(home)
    if user.findtext("UploadOnlyDir"):
        print(os.path.join(home, user.findtext("UploadOnlyDir")))
PY
chown www-data:www-data "$CONFIG"
# docasne soubory sluzby (GWsIO.CreateTempFolder bere Path.GetTempPath, tj. TMPDIR), ne sdilene /tmp
mkdir -p "$RUN/tmp" && chown www-data:www-data "$RUN/tmp"

if [ ! -f "$RUN/apache/server.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" -addext basicConstraints=CA:FALSE \
        -keyout "$RUN/apache/server.key" -out "$RUN/apache/server.crt" 2>/dev/null
fi

M=/usr/lib/apache2/modules
cat > "$RUN/apache/apache2.conf" <<CONF
ServerRoot /etc/apache2
ServerName 127.0.0.1
PidFile $RUN/apache/apache2.pid
Mutex file:$RUN/apache
Listen 127.0.0.1:$PORT
User www-data
Group www-data
ErrorLog /dev/stderr
LoadModule mpm_prefork_module $M/mod_mpm_prefork.so
LoadModule authz_core_module $M/mod_authz_core.so
LoadModule mime_module $M/mod_mime.so
LoadModule socache_shmcb_module $M/mod_socache_shmcb.so
LoadModule ssl_module $M/mod_ssl.so
LoadModule mono_module $M/mod_mono.so
TypesConfig /etc/mime.types
DocumentRoot $RUN/www
SSLEngine on
SSLCertificateFile $RUN/apache/server.crt
SSLCertificateKeyFile $RUN/apache/server.key
SSLVerifyClient optional_no_ca
SSLVerifyDepth 5
SSLOptions +ExportCertData
MonoServerPath wsdms /usr/bin/mod-mono-server4
MonoApplications wsdms "/:$RUN/www"
MonoSetEnv wsdms MONO_IOMAP=all;WSDMS_CONFIG=$CONFIG;TMPDIR=$RUN/tmp
<Location />
    MonoSetServerAlias wsdms
    SetHandler mono
    Require all granted
</Location>
CONF

echo "WsDMS: https://127.0.0.1:$PORT/WsDms.asmx  (konfigurace $CONFIG)"
exec apache2 -DFOREGROUND -f "$RUN/apache/apache2.conf"
