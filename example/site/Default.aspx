<%-- Host example (plays SharePoint's part): the web part page with the web part manager, the tool pane and the tiles web part. --%>
<%@ Page Language="C#" %>
<%@ Register TagPrefix="AEME" Namespace="Torvatec.WebPart.Aeme.F.WebPartMain" Assembly="Torvatec.WebPart.AEME.F" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Tiles navigation</title></head>
<body>
<form id="aspnetForm" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<WebParts:WebPartManager ID="WebPartManager" runat="server" />
<WebPartPages:ToolPane ID="ToolPane" runat="server" />
<AEME:WebPartMain ID="g_5c0e7a3d_2f41_4b8e_9d6a_1e7f3c2b8a90" runat="server" />
</form>
</body>
</html>
