<%@ Page Language="C#" MasterPageFile="~/SitePublic.Master" AutoEventWireup="true" CodeBehind="ViewCustomer.aspx.cs" Inherits="Elrorex.ViewCustomer" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        function JS_LShow(id, s) { document.getElementById(id).style.display = (s == 'show') ? 'block' : 'none'; }
        function JS_LTypeAttribute(s) { JS_LShow('LTypeAttribute', s); }
        function JS_LnotStart(s) { JS_LShow('LnotStart', s); }
        function JS_Ldelay(s) { JS_LShow('Ldelay', s); }
    </script>
    <h3><asp:Label ID="LabTitle" runat="server" Text="客户资料" /></h3>
    <div id="LTypeAttribute" style="display:none">该客户已封存，不计算跟进周期</div>
    <div id="LnotStart" style="display:none">该客户的周期状态已停止，不计算跟进周期</div>
    <div id="Ldelay" style="display:none">该客户的跟进周期已延期</div>
    <table>
        <tr><td>客户姓名</td><td><asp:Label ID="LabCustName" runat="server" /></td><td>联系电话</td><td><asp:Label ID="LabCustPhone" runat="server" /></td></tr>
        <tr><td>QQ/微信</td><td><asp:Label ID="LabCustQQ" runat="server" /></td><td>生日</td><td><asp:Label ID="LabCustBirth" runat="server" /></td></tr>
        <tr><td>客户来源</td><td><asp:Label ID="LabCustFrom" runat="server" /></td><td>客户类型</td><td><asp:Label ID="LabCustType" runat="server" /></td></tr>
        <tr><td>意向产品</td><td><asp:Label ID="LabCustProduct" runat="server" /></td><td>成交金额</td><td><asp:Label ID="LabAmount" runat="server" /></td></tr>
        <tr><td>客户地址</td><td colspan="3"><asp:Label ID="LabCustAddress" runat="server" /></td></tr>
        <tr><td>建档日期</td><td><asp:Label ID="LabCreateDate" runat="server" /></td><td>最后跟进</td><td><asp:Label ID="LabLastFollowDate" runat="server" /></td></tr>
        <tr><td>到期日期</td><td><asp:Label ID="LabExpirationDate" runat="server" /></td><td>超期</td><td><asp:Label ID="LabExpHour" runat="server" /></td></tr>
        <tr><td>跟进周期</td><td><asp:Label ID="LabCurrentDays" runat="server" /></td><td>所属人员</td><td><asp:Label ID="LabBelongUserName" runat="server" /></td></tr>
    </table>
    <h4>跟进记录</h4>
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnPageIndexChanging="GridView1_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="CFTrans" HeaderText="次数" />
            <asp:BoundField DataField="CFDate" HeaderText="日期" />
            <asp:BoundField DataField="CFTranType" HeaderText="操作" />
            <asp:BoundField DataField="UserNameFollow" HeaderText="操作人" />
            <asp:BoundField DataField="TypeName1" HeaderText="客户类型" />
            <asp:BoundField DataField="FollTypeName" HeaderText="跟进方式" />
            <asp:BoundField DataField="DecorateProgressName" HeaderText="装修进度" />
            <asp:BoundField DataField="FollowStageName" HeaderText="跟进阶段" />
            <asp:BoundField DataField="HouseModelName" HeaderText="房屋户型" />
            <asp:BoundField DataField="HousePropertyName" HeaderText="房屋性质" />
            <asp:BoundField DataField="FollMarkName" HeaderText="跟进备注" />
            <asp:BoundField DataField="CFOther" HeaderText="内容" />
        </Columns>
    </asp:GridView>
</asp:Content>
