// Shared client script of the back office pages.
function height() {
    if (window.frameElement) window.frameElement.height = document.body.scrollHeight;
}
function SignOff() {
    var path = document.querySelector('script[src$="js/common.js"]').getAttribute('src').replace('js/common.js', '');
    window.top.location.href = path + 'Login.aspx?signoff=1';
}
// Search box: lists the records of a kind that match the typed text (Lookup.ashx); choosing one puts its text
// into the box and its id into the box's "<id>_hidden" field, then calls onChoose(id, text) when given.
function CallList(obj, kind, evt, extra, onChoose) {
    var path = document.querySelector('script[src$="js/common.js"]').getAttribute('src').replace('js/common.js', '');
    var list = document.getElementById(obj.id + '_list');
    if (!list) {
        list = document.createElement('select');
        list.id = obj.id + '_list'; list.size = 6; list.style.position = 'absolute';
        obj.parentNode.insertBefore(list, obj.nextSibling);
        list.onchange = function () {
            var o = list.options[list.selectedIndex];
            obj.value = o.text;
            var h = document.getElementById(obj.id + '_hidden');
            if (h) h.value = o.value;
            list.style.display = 'none';
            if (list.onChoose) list.onChoose(o.value, o.text);
        };
    }
    list.onChoose = onChoose;
    var x = new XMLHttpRequest();
    x.open('GET', path + 'Lookup.ashx?kind=' + encodeURIComponent(kind) + '&q=' + encodeURIComponent(obj.value) + '&p=' + encodeURIComponent(extra || ''));
    x.onload = function () {
        list.innerHTML = '';
        x.responseText.split('\n').forEach(function (l) {
            if (!l) return;
            var i = l.indexOf('|'), o = document.createElement('option');
            o.value = l.substring(0, i); o.text = l.substring(i + 1);
            list.appendChild(o);
        });
        list.style.display = list.options.length ? '' : 'none';
    };
    x.send();
}
