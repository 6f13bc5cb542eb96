<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="DataUploader.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DataUploader - Default</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>DataUploader</h1>
        <p><a href="DemoPage.aspx">DemoPage</a> | <a href="FullSync.aspx?DemoMode=true">FullSync (demo)</a></p>
    </form>
</body>
</html>
