// Moves the selected options between the candidate and result lists of a grouped item picker,
// and keeps the ids of the result list in the picker's posted field.
function ABMoveMgr_Init(candidateId, resultId, addId, removeId, selectionId) {
    var candidate = document.getElementById(candidateId);
    var result = document.getElementById(resultId);
    var selection = document.getElementById(selectionId);
    function keep() {
        var ids = [];
        for (var i = 0; i < result.options.length; i++) {
            ids.push(result.options[i].value);
        }
        selection.value = ids.join(";#");
    }
    function move(from, to) {
        for (var i = 0; i < from.options.length;) {
            var option = from.options[i];
            if (option.selected) {
                from.removeChild(option);
                option.selected = false;
                to.appendChild(option);
            } else {
                i++;
            }
        }
        keep();
        return false;
    }
    document.getElementById(addId).onclick = function () { return move(candidate, result); };
    document.getElementById(removeId).onclick = function () { return move(result, candidate); };
    candidate.ondblclick = function () { return move(candidate, result); };
    result.ondblclick = function () { return move(result, candidate); };
}
