// Stands in for SharePoint's client script loader and dialog (SP.SOD, SP.UI.ModalDialog).
var SP = {
    SOD: { executeOrDelayUntilScriptLoaded: function (func, scriptName) { func(); } },
    UI: { ModalDialog: { showModalDialog: function (options) {
        var dialog = document.createElement("div");
        dialog.style.cssText = "position:fixed;top:10%;left:10%;background:#fff;border:1px solid #888;padding:8px";
        dialog.innerHTML = "<b>" + options.title + "</b> <a href='#' onclick='this.parentNode.parentNode.removeChild(this.parentNode);return false'>Close</a><br/>"
            + "<iframe src='" + options.url + "' width='" + options.width + "' height='" + options.height + "'></iframe>";
        document.body.appendChild(dialog);
    } } }
};
