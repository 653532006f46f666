// The link beside a lookup drop-down that opens the edit form of the chosen item; it follows the
// choice and is hidden while nothing is chosen.
var Lookup_EditForms = {};

function Lookup_RegisterItemEditMode(id, editFormUrl, enabled) {
    var select = document.getElementById(id);
    var link = document.createElement("a");
    link.id = id + "_EditLink";
    link.innerHTML = "Edit item";
    link.style.marginLeft = "6px";
    link.onclick = function () {
        if (window.Lookup_OpenInDialog && window.SP && SP.UI && SP.UI.ModalDialog) {
            SP.UI.ModalDialog.showModalDialog({ url: link.href, title: link.innerHTML, width: 640, height: 480 });
            return false;
        }
        return true;
    };
    select.parentNode.insertBefore(link, select.nextSibling);
    Lookup_EditForms[id] = { url: editFormUrl, enabled: enabled };
    Lookup_UpdateEditLink(select);
}

function Lookup_UpdateEditLink(select) {
    var form = Lookup_EditForms[select.id];
    var link = document.getElementById(select.id + "_EditLink");
    if (!form || !link) {
        return;
    }
    var id = select.value;
    link.href = form.url + (form.url.indexOf("?") < 0 ? "?" : "&") + "ID=" + id;
    link.style.display = form.enabled && id ? "" : "none";
}
