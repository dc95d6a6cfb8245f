<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="CustomerFollow.aspx.cs" Inherits="Elrorex.CustomerFollow" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 客户跟进</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="客户列表" OnClick="BtMenuList_Click" />
    </p>
    <p>
        跟进日期 <asp:TextBox ID="TxtStartDate" runat="server" /> - <asp:TextBox ID="TxtEndDate" runat="server" />
        <asp:DropDownList ID="DDLCustomerType" runat="server" />
        <asp:DropDownList ID="DDLDecorateProgress" runat="server" />
        <asp:DropDownList ID="DDLFollowStage" runat="server" />
        电话 <asp:TextBox ID="TxtCustPhone_Find" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelTrack" runat="server">
        <h4>联系跟进</h4>
        <p>
            客户编号 <asp:Label ID="LabCustomerID" runat="server" />
            姓名 <asp:Label ID="LabCustName" runat="server" />
            电话 <asp:Label ID="LabCustPhone" runat="server" />
            QQ/微信 <asp:Label ID="LabCustQQ" runat="server" />
        </p>
        <p>客户类型 <asp:DropDownList ID="DDLTypeID_Add" runat="server" /></p>
        <p>跟进方式 <asp:DropDownList ID="DDLCustomerFollowType_Add" runat="server" /></p>
        <p>装修进度 <asp:DropDownList ID="DDLDecorateProgress_Add" runat="server" /></p>
        <p>跟进阶段 <asp:DropDownList ID="DDLFollowStage_Add" runat="server" /></p>
        <p>房屋户型 <asp:DropDownList ID="DDLHouseModel_Add" runat="server" /></p>
        <p>房屋性质 <asp:DropDownList ID="DDLHouseProperty_Add" runat="server" /></p>
        <p>跟进备注 <asp:DropDownList ID="DDLFollowMark_Add" runat="server" /></p>
        <p>成交金额 <asp:TextBox ID="TxtAmount_Add" runat="server" /> (元)</p>
        <p>跟进内容 <asp:TextBox ID="TxtCFOther_Add" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
        <asp:Button ID="BT_Add" runat="server" Text="保存跟进" OnClick="BT_Add_Click" />
        <h4>跟进记录</h4>
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnPageIndexChanging="GridView2_PageIndexChanging">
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
            </Columns>
        </asp:GridView>
        <h4>封存客户</h4>
        <p>封存为类型 <asp:DropDownList ID="DDLCustType_Safekeep" runat="server" /></p>
        <p>封存原因 <asp:TextBox ID="TxtCFOther_keep" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></p>
        <asp:Button ID="BtSafekeep" runat="server" Text="封存" OnClick="BtSafekeep_Click" OnClientClick="return confirm('确定封存该客户？');" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand"
            OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="CustPhone" HeaderText="电话" />
                <asp:BoundField DataField="CustQQ" HeaderText="QQ/微信" />
                <asp:BoundField DataField="FromName" HeaderText="来源" />
                <asp:BoundField DataField="TypeName" HeaderText="类型" />
                <asp:BoundField DataField="ProductName" HeaderText="意向产品" />
                <asp:BoundField DataField="DecorateProgressName" HeaderText="装修进度" />
                <asp:BoundField DataField="FollowStageName" HeaderText="跟进阶段" />
                <asp:BoundField DataField="CreateDate" HeaderText="建档日期" />
                <asp:BoundField DataField="LastFollowDate" HeaderText="跟进日期" />
                <asp:BoundField DataField="ExpirationDate" HeaderText="到期日期" />
                <asp:BoundField DataField="ExpHour" HeaderText="超期小时" />
                <asp:BoundField DataField="DelayDays" HeaderText="延期天数" />
                <asp:TemplateField HeaderText="操作">
                    <ItemTemplate>
                        <asp:Button ID="ButtonTrack" runat="server" Text="跟进" CommandName="TrackUI" CommandArgument='<%# Eval("CustomerID") %>' />
                        <asp:Button ID="ButtonView" runat="server" Text="查看" CommandName="ViewUI" CommandArgument='<%# Eval("CustomerID") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
