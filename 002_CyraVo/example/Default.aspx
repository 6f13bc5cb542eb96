<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="CyraVoExample.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CyraVo - esempio</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>CyraVo - esempio</h1>
        <p><asp:Label ID="lblUtente" runat="server" /></p>
        <pre><asp:Label ID="lblMenu" runat="server" /></pre>
        <asp:Button ID="btnWIP" runat="server" Text="Pagina WIP" OnClick="btnWIP_Click" />
    </form>
</body>
</html>
