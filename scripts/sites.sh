#!/usr/bin/env bash
# Serves the three sites (start|stop): one fastcgi-mono-server4 per site behind Debian's nginx on 127.0.0.1
# (ports in env.sh, the API site also on port 80 for the upstream host names). Config and logs go to $RUN.
. "$(dirname "$0")/env.sh"
SITES="api:$API_PORT:001_Alipay admin:$ADMIN_PORT:003_part member:$MEMBER_PORT:005_part"
HOSTS="api.upstream.example api.payservice.example www.gopay.com.cn"
NGX="$RUN/nginx"
PARAMS=''
for p in 'QUERY_STRING $query_string' 'REQUEST_METHOD $request_method' 'CONTENT_TYPE $content_type' 'CONTENT_LENGTH $content_length' 'SCRIPT_NAME $fastcgi_script_name' 'REQUEST_URI $request_uri' 'DOCUMENT_URI $document_uri' 'DOCUMENT_ROOT $document_root' 'SERVER_PROTOCOL $server_protocol' 'GATEWAY_INTERFACE CGI/1.1' 'REMOTE_ADDR $remote_addr' 'REMOTE_PORT $remote_port' 'SERVER_ADDR $server_addr' 'SERVER_PORT $server_port' 'SERVER_NAME $server_name' 'HTTP_HOST $http_host' 'PATH_INFO ""' 'SCRIPT_FILENAME $document_root$fastcgi_script_name'; do PARAMS+="fastcgi_param $p; "; done

stop() {
  pids=""
  [ -f "$NGX/nginx.pid" ] && pids="$(cat "$NGX/nginx.pid")" && nginx -p "$NGX" -c "$NGX/nginx.conf" -s quit 2>/dev/null
  for s in $SITES; do
    f="$RUN/fcgi-${s%%:*}.pid"
    [ -f "$f" ] && pids="$pids $(cat "$f")" && kill "$(cat "$f")" 2>/dev/null; rm -f "$f"
  done
  for p in $pids; do for i in $(seq 20); do kill -0 "$p" 2>/dev/null || break; sleep 0.5; done; done
  true
}

start() {
  grep -q "www.gopay.com.cn" /etc/hosts || echo "127.0.0.1 $HOSTS" >> /etc/hosts
  mkdir -p "$NGX/tmp"
  { echo "user root; worker_processes 1; pid $NGX/nginx.pid; error_log $NGX/error.log;"
    echo "events { worker_connections 256; }"
    echo "http { access_log $NGX/access.log; client_body_temp_path $NGX/tmp/body; fastcgi_temp_path $NGX/tmp/fcgi;"
    echo "  proxy_temp_path $NGX/tmp/proxy; uwsgi_temp_path $NGX/tmp/uwsgi; scgi_temp_path $NGX/tmp/scgi;"
    echo "  fastcgi_read_timeout 600s; client_max_body_size 20m;"
    for s in $SITES; do
      IFS=: read -r name port dir <<< "$s"
      echo "  server { listen 127.0.0.1:$port; $([ "$name" = api ] && echo "listen 127.0.0.1:80;") root $ROOT/$dir/src;"
      echo "    location / { fastcgi_pass 127.0.0.1:1$port; fastcgi_index Default.aspx; $PARAMS } }"
    done
    echo "}"; } > "$NGX/nginx.conf"
  for s in $SITES; do
    IFS=: read -r name port dir <<< "$s"
    nohup fastcgi-mono-server4 --applications=/:"$ROOT/$dir/src" --socket=tcp:127.0.0.1:1$port \
      --logfile="$RUN/fcgi-$name.log" --loglevels=Standard > "$RUN/fcgi-$name.out" 2>&1 &
    echo $! > "$RUN/fcgi-$name.pid"
  done
  nginx -p "$NGX" -c "$NGX/nginx.conf" || exit 1
  # The first request compiles each site's App_Code: wait for it here.
  for s in $SITES; do
    IFS=: read -r name port dir <<< "$s"
    for i in $(seq 300); do
      code=$(curl -s -o /dev/null -w '%{http_code}' -m 600 "http://127.0.0.1:$port/") && [ "$code" != 502 ] && break
      sleep 1
    done
    case "$code" in 000|502) echo "$name site did not start: see $RUN/fcgi-$name.*"; exit 1 ;; esac
    echo "$name site: http://127.0.0.1:$port/$([ "$code" = 500 ] && echo " (answers 500: see its App_Code)")"
  done
}

case "$1" in
  start) stop; start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop"; exit 2 ;;
esac
