<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DemoPage.aspx.cs" Inherits="DataUploader.DemoPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DataUploader - DemoPage</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>DataUploader - demo</h1>
        <p><a href="SyncDoc.aspx?DOC=FT1&amp;Anno=2024&amp;DemoMode=true">SyncDoc FT1/2024</a></p>
        <p><a href="FullSync.aspx?DemoMode=true">FullSync</a></p>
    </form>
</body>
</html>
