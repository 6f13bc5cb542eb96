<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FullSync.aspx.cs" Inherits="DataUploader.FullSync" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DataUploader - FullSync</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblOut" runat="server"></asp:Label>
    </form>
</body>
</html>
