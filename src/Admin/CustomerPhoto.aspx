<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="CustomerPhoto.aspx.cs" Inherits="Elrorex.CustomerPhoto" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 客户照片</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="照片列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtMenuAdd" runat="server" Text="添加照片" OnClick="BtMenuAdd_Click" />
    </p>
    <p>
        姓名 <asp:TextBox ID="TxtCustName_Find" runat="server" />
        上传日期 <asp:TextBox ID="TxtDateStart" runat="server" /> - <asp:TextBox ID="TxtDateEnd" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelAdd" runat="server">
        <p>客户姓名 <asp:TextBox ID="TxtCustName_Add" runat="server" />
            <asp:Button ID="BtFindCustName" runat="server" Text="查找客户" OnClick="BtFindCustName_Click" />
            <asp:DropDownList ID="DDLCustID_Add" runat="server" /></p>
        <p>照片 <input type="file" id="FacePhoto_Edit" runat="server" accept="image/*" /> (jpg/jpeg/gif/bmp/png，不超过1000K)</p>
        <p>照片说明 <asp:TextBox ID="TxtPhotoDetail_Add" runat="server" MaxLength="50" /></p>
        <asp:Button ID="BT_Add" runat="server" Text="上传照片" OnClick="BT_Add_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <ul class="ace-thumbnails"><asp:Literal ID="LiteralPhoto" runat="server" /></ul>
    </asp:Panel>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server">
    <script type="text/javascript">
        document.addEventListener('click', function (e) {
            var a = e.target.closest("a[name='DelPhotoN']");
            if (!a) return;
            e.preventDefault();
            if (!confirm('确定删除这张照片？')) return;
            var id = a.getAttribute('value'), x = new XMLHttpRequest();
            x.open('POST', 'DeletePhoto.aspx');
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () {
                if (x.responseText == '删除照片成功') { var li = document.getElementById(id); li.parentNode.removeChild(li); }
                alert(x.responseText == '删除照片成功' ? '删除照片成功' : '删除照片失败');
            };
            x.send('cpid=' + encodeURIComponent(id));
        });
    </script>
</asp:Content>
