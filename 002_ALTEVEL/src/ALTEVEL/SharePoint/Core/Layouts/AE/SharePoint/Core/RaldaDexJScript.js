// Core client functions: open a page in a modal dialog, optionally reloading this page when it closes.
function RaldaDex_OpenDialog(title, url, onClose) {
    if (typeof SP !== 'undefined' && SP.UI && SP.UI.ModalDialog) {
        SP.UI.ModalDialog.showModalDialog({ title: title, url: url, allowMaximize: true, showClose: true, dialogReturnValueCallback: onClose });
    } else {
        var dialog = window.open(url, '_blank');
        if (onClose && dialog) {
            var timer = window.setInterval(function () { if (dialog.closed) { window.clearInterval(timer); onClose(); } }, 500);
        }
    }
}

function RaldaDex_ModalDialog(title, url) {
    RaldaDex_OpenDialog(title, url, null);
}

function RaldaDex_ModalDialogWithRefresh(title, url) {
    RaldaDex_OpenDialog(title, url, function () { window.location.reload(); });
}
