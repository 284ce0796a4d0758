// A page sends a message to the app by going to uniwebview://PATH?key=value&...; empty values are left out.
function send(path, args) {
  var query = Object.keys(args || {}).filter(function (k) { return args[k]; })
    .map(function (k) { return k + '=' + encodeURIComponent(args[k]); }).join('&');
  location.href = 'uniwebview://' + path + (query ? '?' + query : '');
}
