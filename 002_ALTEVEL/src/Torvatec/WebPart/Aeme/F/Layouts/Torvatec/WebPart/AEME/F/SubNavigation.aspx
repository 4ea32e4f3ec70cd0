<%@ Page Language="C#" AutoEventWireup="true" Inherits="Torvatec.WebPart.Aeme.F.Layouts.Torvatec.WebPart.AEME.F.SubNavigation, Torvatec.WebPart.AEME.F" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="litPageTitle" runat="server" Visible="false" /></title>
</head>
<body>
    <form id="formSubNavigation" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <h2><asp:Literal ID="litPageTitleArea" runat="server" Visible="false" /></h2>
        <asp:Literal ID="LiteralErrorMessage" runat="server" />
        <asp:PlaceHolder ID="PlaceHolderControls" runat="server" />
        <asp:PlaceHolder ID="PlaceHolderNavigation" runat="server" />
    </form>
</body>
</html>
