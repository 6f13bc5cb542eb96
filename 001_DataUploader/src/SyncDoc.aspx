<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SyncDoc.aspx.cs" Inherits="DataUploader.SyncDoc" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DataUploader - SyncDoc</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="lblOut" runat="server"></asp:Label>
    </form>
</body>
</html>
