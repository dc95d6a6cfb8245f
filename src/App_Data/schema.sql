-- Database schema of the CRM (SQL Server; database collation Chinese_PRC_CI_AS), run once on a new, empty database.
-- Tables and columns the code uses, no foreign keys, and the seed rows no page can create.
-- No user account: regsiter/Register.aspx creates the first admin. Lookup lists are filled through their pages.

CREATE TABLE BS_CreateNewID (
    StrDate varchar(8) NOT NULL,
    IntDate int NOT NULL,
    CurValue bigint NULL
);

CREATE TABLE BS_Config (
    ID int NOT NULL PRIMARY KEY,
    ConfigCode varchar(10) NOT NULL,
    ConfigName nvarchar(50) NOT NULL,
    ConfigValue nvarchar(20) NOT NULL,
    Comment nvarchar(200) NULL
);

CREATE TABLE BS_Admin (
    ID bigint NOT NULL PRIMARY KEY,
    UserID nvarchar(20) NOT NULL,
    UserName nvarchar(20) NOT NULL,
    PassWord varchar(50) NOT NULL,
    EditDate datetime NULL,
    LoginDate datetime NULL,
    State char(1) NOT NULL,
    AdminType varchar(10) NULL,
    Question nvarchar(100) NULL,
    Answer nvarchar(100) NULL,
    CreateUserID bigint NULL,
    FaceImage nvarchar(100) NULL
);

CREATE TABLE BS_Role (
    ID bigint NOT NULL PRIMARY KEY,
    RoleName nvarchar(20) NOT NULL,
    Comment nvarchar(200) NULL,
    State char(1) NOT NULL,
    RoleType varchar(10) NULL
);

CREATE TABLE BS_RoleMapUser (
    ID bigint NOT NULL PRIMARY KEY,
    UserID bigint NOT NULL,
    RoleID bigint NOT NULL,
    RoleType varchar(10) NOT NULL,
    CreateTime datetime NULL
);

CREATE TABLE BS_Menu (
    ID int NOT NULL PRIMARY KEY,
    LevelID int NOT NULL,
    ParentID int NULL,
    PageName nvarchar(50) NOT NULL,
    PageUrl varchar(200) NULL,
    PageFileName varchar(100) NULL,
    PageType varchar(10) NOT NULL,
    PageIco varchar(50) NULL,
    OrderSeqID int NOT NULL,
    HaveSonLevel bit NOT NULL,
    State char(1) NOT NULL
);

CREATE TABLE BS_RoleMapMenu (
    ID bigint NOT NULL PRIMARY KEY,
    RoleID bigint NOT NULL,
    MenuID int NOT NULL
);

CREATE TABLE BS_Notice (
    ID bigint NOT NULL PRIMARY KEY,
    NoTitle nvarchar(50) NOT NULL,
    NoContent nvarchar(max) NULL,
    NoDate datetime NOT NULL,
    Hits int NOT NULL,
    State char(1) NOT NULL,
    UserID nvarchar(20) NULL,
    ShowType varchar(10) NOT NULL
);

CREATE TABLE BS_Register (
    MAC varchar(200) NULL,
    MACCode varchar(50) NULL,
    HIDCode varchar(100) NULL,
    EndTime datetime NULL,
    AddTime datetime NULL,
    IPName varchar(50) NULL,
    CustName nvarchar(100) NULL,
    DomainName varchar(100) NULL,
    Contacts nvarchar(50) NULL,
    QQ varchar(50) NULL,
    TelePhone varchar(50) NULL,
    Email varchar(100) NULL
);

CREATE TABLE Customer (
    CustomerID bigint NOT NULL PRIMARY KEY,
    CustTrans int NOT NULL,
    CustName nvarchar(20) NOT NULL,
    CustAddress nvarchar(50) NOT NULL,
    CustPhone nvarchar(20) NOT NULL,
    CustQQ nvarchar(50) NULL,
    CustChat nvarchar(50) NULL,
    CustFromID bigint NOT NULL,
    CustTypeID bigint NOT NULL,
    CustProductID bigint NOT NULL,
    CustBirth datetime NOT NULL,
    CurrentDays int NOT NULL,
    CycleDays int NOT NULL,
    DelayDays int NOT NULL,
    IsDayStart char(1) NOT NULL,
    BelongUserID bigint NOT NULL,
    CreateUserID bigint NULL,
    EditUserID bigint NULL,
    Amount decimal(18,2) NULL,
    State char(1) NOT NULL DEFAULT ('Y'),
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    LastFollowDate datetime NOT NULL DEFAULT (GETDATE()),
    EditDate datetime NULL
);

CREATE TABLE CustomerFollow (
    CustFollID bigint NOT NULL PRIMARY KEY,
    CustomerID bigint NOT NULL,
    CFTrans int NOT NULL,
    CFFollowType bigint NULL,
    CFHouseModel bigint NULL,
    CFDecorateProgress bigint NULL,
    CFProperty bigint NULL,
    CFStage bigint NULL,
    CFType bigint NULL,
    CFFollowMark bigint NULL,
    CFOther nvarchar(2000) NULL,
    CFTranType varchar(4) NOT NULL,
    CreateUserID bigint NULL,
    CFDate datetime NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE CustomerTrans (
    CustomerTransID bigint NOT NULL PRIMARY KEY,
    CustomerTransName nvarchar(100) NOT NULL,
    CreateUserID bigint NOT NULL,
    ChangeUserID bigint NULL,
    TransType char(1) NULL,
    State char(1) NOT NULL,
    CheckState char(1) NOT NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    ChangeDate datetime NULL
);

CREATE TABLE ChangeSetItem (
    ID bigint NOT NULL PRIMARY KEY,
    ChangeSetID bigint NOT NULL,
    ItemID bigint NOT NULL,
    State char(1) NOT NULL,
    EditDate datetime NULL
);

CREATE TABLE DelayDay (
    DelayDayID bigint NOT NULL PRIMARY KEY,
    DelayDayName nvarchar(100) NOT NULL,
    CreateUserID bigint NOT NULL,
    ChangeUserID bigint NULL,
    DelayType char(1) NULL,
    DelayDays int NOT NULL,
    State char(1) NOT NULL,
    CheckState char(1) NOT NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    ChangeDate datetime NULL,
    ChangeRemark nvarchar(200) NULL
);

CREATE TABLE CustomerPhoto (
    CustPhoID bigint NOT NULL PRIMARY KEY,
    CustomerID bigint NOT NULL,
    CreateUserID bigint NULL,
    PhotoFileName nvarchar(100) NULL,
    PhotoThumbName nvarchar(100) NULL,
    PhotoDetail nvarchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE Complain (
    ComplainID bigint NOT NULL PRIMARY KEY,
    CustomerID bigint NULL,
    ComplainTitle nvarchar(100) NULL,
    ComplainContent nvarchar(max) NULL,
    State char(1) NULL,
    CreateDate datetime NULL,
    ComplainDate datetime NULL,
    DisposeDate datetime NULL,
    CreateUserID bigint NULL,
    ComplainUserID bigint NULL,
    DisposeUserID bigint NULL
);

CREATE TABLE CustomerType (
    CustomerTypeID bigint NOT NULL PRIMARY KEY,
    TypeName nvarchar(20) NOT NULL,
    TypeAttribute varchar(10) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE CustomerFrom (
    CustFromID bigint NOT NULL PRIMARY KEY,
    FromName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE CustomerProduct (
    CustomerProductID bigint NOT NULL PRIMARY KEY,
    ProductName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE CustomerFollowType (
    CustFollTypeID bigint NOT NULL PRIMARY KEY,
    FollTypeName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE CustomerFollowMark (
    CustFollMarkID bigint NOT NULL PRIMARY KEY,
    FollMarkName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE FollowStage (
    FollowStageID bigint NOT NULL PRIMARY KEY,
    FollowStageName nvarchar(20) NOT NULL,
    FlowOrderID int NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE DecorateProgress (
    DecorateProgressID bigint NOT NULL PRIMARY KEY,
    DecorateProgressName nvarchar(20) NOT NULL,
    FlowOrderID int NOT NULL,
    EndStage char(1) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE HouseModel (
    HouseModelID bigint NOT NULL PRIMARY KEY,
    HouseModelName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE HouseProperty (
    HousePropertyID bigint NOT NULL PRIMARY KEY,
    HousePropertyName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

CREATE TABLE HouseMaterial (
    HouseMaterialID bigint NOT NULL PRIMARY KEY,
    HouseMaterialName nvarchar(20) NOT NULL,
    State char(1) NOT NULL,
    CreateUserID bigint NULL
);

-- Seed rows.
INSERT INTO BS_CreateNewID (StrDate, IntDate, CurValue) VALUES ('19000101', 0, 0);

INSERT INTO BS_Config (ID, ConfigCode, ConfigName, ConfigValue, Comment) VALUES
    (1, 'C011', '每页显示数量', '10', '5~50'),
    (2, 'C012', '网站名称', '家装客户管理系统', '20字以内，N=默认名称'),
    (3, 'C013', '客户跟进周期(天)', '10', '1~1000');

INSERT INTO BS_Role (ID, RoleName, Comment, State, RoleType) VALUES
    (2015122400000008, '系统管理员', ' ', 'Y', 'admin');

INSERT INTO BS_Menu (ID, LevelID, ParentID, PageName, PageUrl, PageFileName, PageType, PageIco, OrderSeqID, HaveSonLevel, State) VALUES
    (1, 1, NULL, '首页', 'Admin/index.aspx', 'index.aspx', 'admin', 'icon-home', 1, 0, 'Y'),
    (2, 1, NULL, '客户管理', '#', NULL, 'admin', 'icon-group', 2, 1, 'Y'),
    (201, 2, 2, '我的客户', 'Admin/MyCustomer.aspx', 'MyCustomer.aspx', 'admin', 'icon-user', 1, 0, 'Y'),
    (202, 2, 2, '客户跟进', 'Admin/CustomerFollow.aspx', 'CustomerFollow.aspx', 'admin', 'icon-comments', 2, 0, 'Y'),
    (203, 2, 2, '客户照片', 'Admin/CustomerPhoto.aspx', 'CustomerPhoto.aspx', 'admin', 'icon-picture', 3, 0, 'Y'),
    (204, 2, 2, '客户转交', 'Admin/TransMyCustomer.aspx', 'TransMyCustomer.aspx', 'admin', 'icon-exchange', 4, 0, 'Y'),
    (205, 2, 2, '客户接收', 'Admin/ApplyCustomer.aspx', 'ApplyCustomer.aspx', 'admin', 'icon-download-alt', 5, 0, 'Y'),
    (206, 2, 2, '转交记录', 'Admin/HistoryTrans.aspx', 'HistoryTrans.aspx', 'admin', 'icon-time', 6, 0, 'Y'),
    (207, 2, 2, '客户延期', 'Admin/DelayMyCustomer.aspx', 'DelayMyCustomer.aspx', 'admin', 'icon-calendar', 7, 0, 'Y'),
    (208, 2, 2, '延期记录', 'Admin/HistoryDelayDay.aspx', 'HistoryDelayDay.aspx', 'admin', 'icon-time', 8, 0, 'Y'),
    (209, 2, 2, '删除照片', 'Admin/DeletePhoto.aspx', 'DeletePhoto.aspx', 'admin', 'icon-trash', 9, 0, 'N'),
    (3, 1, NULL, '客户总管', '#', NULL, 'admin', 'icon-briefcase', 3, 1, 'Y'),
    (301, 2, 3, '全部客户', 'Admin/AllCustomer.aspx', 'AllCustomer.aspx', 'admin', 'icon-th-list', 1, 0, 'Y'),
    (302, 2, 3, '封存客户', 'Admin/SafeCustomer.aspx', 'SafeCustomer.aspx', 'admin', 'icon-lock', 2, 0, 'Y'),
    (303, 2, 3, '延期签核', 'Admin/BS_ApplyDelay.aspx', 'BS_ApplyDelay.aspx', 'admin', 'icon-check', 3, 0, 'Y'),
    (4, 1, NULL, '基础资料', '#', NULL, 'admin', 'icon-list', 4, 1, 'Y'),
    (401, 2, 4, '客户类型', 'Admin/CustomerType.aspx', 'CustomerType.aspx', 'admin', 'icon-tags', 1, 0, 'Y'),
    (402, 2, 4, '客户来源', 'Admin/CustomerFrom.aspx', 'CustomerFrom.aspx', 'admin', 'icon-tags', 2, 0, 'Y'),
    (403, 2, 4, '意向产品', 'Admin/CustomerProduct.aspx', 'CustomerProduct.aspx', 'admin', 'icon-tags', 3, 0, 'Y'),
    (404, 2, 4, '跟进方式', 'Admin/CustomerFollowType.aspx', 'CustomerFollowType.aspx', 'admin', 'icon-tags', 4, 0, 'Y'),
    (405, 2, 4, '跟进备注', 'Admin/CustomerFollowMark.aspx', 'CustomerFollowMark.aspx', 'admin', 'icon-tags', 5, 0, 'Y'),
    (406, 2, 4, '跟进阶段', 'Admin/FollowStage.aspx', 'FollowStage.aspx', 'admin', 'icon-tags', 6, 0, 'Y'),
    (407, 2, 4, '装修进度', 'Admin/DecorateProgress.aspx', 'DecorateProgress.aspx', 'admin', 'icon-tags', 7, 0, 'Y'),
    (408, 2, 4, '房屋户型', 'Admin/HouseModel.aspx', 'HouseModel.aspx', 'admin', 'icon-tags', 8, 0, 'Y'),
    (409, 2, 4, '房屋性质', 'Admin/HouseProperty.aspx', 'HouseProperty.aspx', 'admin', 'icon-tags', 9, 0, 'Y'),
    (410, 2, 4, '装修建材', 'Admin/HouseMaterial.aspx', 'HouseMaterial.aspx', 'admin', 'icon-tags', 10, 0, 'Y'),
    (5, 1, NULL, '系统管理', '#', NULL, 'admin', 'icon-cogs', 5, 1, 'Y'),
    (501, 2, 5, '用户账号', 'Admin/admin.aspx', 'admin.aspx', 'admin', 'icon-user', 1, 0, 'Y'),
    (502, 2, 5, '权限组', 'Admin/BS_Role.aspx', 'BS_Role.aspx', 'admin', 'icon-key', 2, 0, 'Y'),
    (503, 2, 5, '系统设定', 'Admin/config.aspx', 'config.aspx', 'admin', 'icon-wrench', 3, 0, 'Y'),
    (504, 2, 5, '公告管理', 'Admin/BS_Notice.aspx', 'BS_Notice.aspx', 'admin', 'icon-bullhorn', 4, 0, 'Y'),
    (505, 2, 5, '个人资料', 'Admin/Setting.aspx', 'Setting.aspx', 'admin', 'icon-cog', 5, 0, 'Y'),
    (506, 2, 5, '注册信息', 'Admin/RegInfo.aspx', 'RegInfo.aspx', 'admin', 'icon-info-sign', 6, 0, 'Y');

INSERT INTO BS_RoleMapMenu (ID, RoleID, MenuID) VALUES
    (1, 2015122400000008, 1),
    (2, 2015122400000008, 2),
    (3, 2015122400000008, 201),
    (4, 2015122400000008, 202),
    (5, 2015122400000008, 203),
    (6, 2015122400000008, 204),
    (7, 2015122400000008, 205),
    (8, 2015122400000008, 206),
    (9, 2015122400000008, 207),
    (10, 2015122400000008, 208),
    (11, 2015122400000008, 209),
    (12, 2015122400000008, 3),
    (13, 2015122400000008, 301),
    (14, 2015122400000008, 302),
    (15, 2015122400000008, 303),
    (16, 2015122400000008, 4),
    (17, 2015122400000008, 401),
    (18, 2015122400000008, 402),
    (19, 2015122400000008, 403),
    (20, 2015122400000008, 404),
    (21, 2015122400000008, 405),
    (22, 2015122400000008, 406),
    (23, 2015122400000008, 407),
    (24, 2015122400000008, 408),
    (25, 2015122400000008, 409),
    (26, 2015122400000008, 410),
    (27, 2015122400000008, 5),
    (28, 2015122400000008, 501),
    (29, 2015122400000008, 502),
    (30, 2015122400000008, 503),
    (31, 2015122400000008, 504),
    (32, 2015122400000008, 505),
    (33, 2015122400000008, 506);
