<%@ Page Language="C#" AutoEventWireup="true" Inherits="ALTEVEL.SharePoint.Core.Layouts.AE.SharePoint.Core.RedirectHandler, Torvatec.WebPart.AEME.F" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Redirect</title>
</head>
<body>
    <form id="formRedirectHandler" runat="server">
        <asp:PlaceHolder ID="PlaceHolderRedirectMain" runat="server" />
    </form>
</body>
</html>
