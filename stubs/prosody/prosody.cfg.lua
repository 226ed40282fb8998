-- The XMPP server of MatrixChat's tests: Debian's prosody on loopback, BOSH at :5280/http-bind
run_as_root = true
data_path = "/tmp/matrixchat-prosody"
certificates = "/tmp/matrixchat-prosody"
pidfile = "/tmp/matrixchat-prosody/prosody.pid"
log = { info = "/tmp/matrixchat-prosody/prosody.log" }
interfaces = { "127.0.0.1" }
http_interfaces = { "127.0.0.1" }
https_ports = { }
modules_enabled = { "roster", "saslauth", "bosh", "groups" }
modules_disabled = { "s2s" }
authentication = "internal_plain"
consider_bosh_secure = true
groups_file = "groups.txt"
VirtualHost "localhost"
