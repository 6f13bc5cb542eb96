<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WIP.aspx.cs" Inherits="CyraVoExample.WIP" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CyraVo - WIP</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblTitolo" runat="server" /></h1>
        <p><asp:Label ID="lblDescrizione" runat="server" /></p>
    </form>
</body>
</html>
