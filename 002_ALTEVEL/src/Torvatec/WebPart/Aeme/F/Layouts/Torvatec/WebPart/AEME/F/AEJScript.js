// Client functions of the tiles web part: open a page in a modal dialog (a new window without SharePoint's dialog).
function AEME_OpenDialog(title, url, width, height) {
    if (typeof SP !== 'undefined' && SP.UI && SP.UI.ModalDialog) {
        SP.UI.ModalDialog.showModalDialog({ title: title, url: url, width: width, height: height, allowMaximize: true, showClose: true });
    } else {
        window.open(url, '_blank', 'width=' + width + ',height=' + height);
    }
}

function AEME_ModalPopUp(title, url) {
    AEME_OpenDialog(title, url, 800, 600);
}

function AEME_ModalPopUpHelp(title, url) {
    AEME_OpenDialog(title, url, 600, 400);
}
