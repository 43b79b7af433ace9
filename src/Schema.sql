-- 各数据库共用的表结构 (SQL Server)

create table ServerConfig (
    ServerId int not null primary key,
    ConnAds nvarchar(500) null,
    DataName nvarchar(500) null,
    ConnUname nvarchar(500) null,
    ConPwd nvarchar(500) null,
    Mark int not null default 0
);

create table ServerLink (
    ShopId bigint not null primary key,
    ServerId int not null default 0,
    ConnectionString nvarchar(1000) null
);

create table Version (
    Id int identity(1,1) primary key,
    Version nvarchar(50) null,
    IsFile int not null default 0,
    Url nvarchar(500) null,
    Remark nvarchar(2000) null,
    UpdateTime datetime null
);

create table Error (
    Id int identity(1,1) primary key,
    error nvarchar(4000) null,
    ErrorMessage nvarchar(4000) null,
    time datetime null,
    ip nvarchar(50) null
);

create table News (
    Id int identity(1,1) primary key,
    Title nvarchar(200) null,
    Content nvarchar(4000) null,
    Url nvarchar(500) null,
    Using int not null default 1,
    UpdateTime datetime null
);

create table UserInfo (
    UserId bigint not null primary key,
    UserName nvarchar(50) not null,
    UserPwd nvarchar(100) null,
    IsDelete int not null default 0,
    LastLoginTime datetime null
);

create table ActivityUser (
    Id int identity(1,1) primary key,
    UserId bigint not null,
    LoginTime datetime null,
    LoginIP nvarchar(50) null,
    LoginType int not null default 0
);

create table ShopList (
    ShopId bigint not null primary key,
    UserId bigint not null default 0,
    ShopName nvarchar(100) null,
    ShopType int not null default 0,
    ShopUrl nvarchar(500) null,
    App_key nvarchar(100) null,
    App_secret nvarchar(100) null,
    UserSession nvarchar(500) null,
    TBAccount nvarchar(100) null,
    TBPassword nvarchar(500) null,
    LastLocation int not null default 0,
    AllowAuthorization int not null default 0,
    AuthorizeTime datetime null,
    ExpiredTime datetime null,
    ServiceStartTime datetime null,
    ServiceEndTime datetime null,
    LastServiceTime datetime null,
    ServiceMeal int not null default 0,
    SerId int not null default 0,
    StorageSyn int not null default 0,
    IsDelete int not null default 0
);

create table PrintInfo (
    Id int identity(1,1) primary key,
    ShopId bigint not null,
    Flag int not null,
    PostCompany nvarchar(100) null,
    TextBoxName nvarchar(100) null,
    PointX int null,
    PointY int null,
    Height int null,
    Length int null,
    DeFaultText nvarchar(500) null,
    UerName nvarchar(100) null,
    Sender nvarchar(100) null,
    UserAdress nvarchar(500) null,
    PostCode nvarchar(20) null,
    UserModile nvarchar(50) null,
    LastOut_Sid nvarchar(100) null,
    BackImageUrl nvarchar(500) null,
    DefaultIndex int null
);

create table GoodsList (
    Num_iid bigint not null,
    Outer_id nvarchar(100) null,
    ShopId bigint not null,
    GoodsType int null,
    Cid bigint null,
    Seller_cids nvarchar(500) null,
    Props nvarchar(4000) null,
    Nick nvarchar(100) null,
    Title nvarchar(200) null,
    ShortTitle nvarchar(200) null,
    Pic_url nvarchar(500) null,
    List_time datetime null,
    Delist_time datetime null,
    Modified datetime null,
    Has_showcase nvarchar(10) null,
    Price decimal(18,2) null,
    CostPrice decimal(18,2) null,
    Num bigint null,
    Stock bigint null,
    Weight decimal(18,2) null,
    Approve_status nvarchar(50) null,
    Is_virtual nvarchar(10) null,
    Goods_status nvarchar(50) null
);

create table GoodsProperty (
    ShopId bigint not null,
    Num_iid bigint not null,
    Sku_id bigint not null,
    Outer_id nvarchar(100) null,
    Price decimal(18,2) null,
    CostPrice decimal(18,2) null,
    Quantity bigint null,
    Weight decimal(18,2) null,
    Properties_name nvarchar(1000) null,
    Sku_spec_id bigint null,
    Properties nvarchar(1000) null,
    Created datetime null,
    Modified datetime null,
    Barcode nvarchar(100) null
);

create table PostList (
    Tid bigint not null,
    Order_code nvarchar(100) null,
    ShopId bigint not null,
    PostType int null,
    Seller_nick nvarchar(100) null,
    Buyer_nick nvarchar(100) null,
    Receiver_name nvarchar(100) null,
    Receiver_mobile nvarchar(50) null,
    Receiver_phone nvarchar(50) null,
    Receiver_state nvarchar(50) null,
    Receiver_city nvarchar(50) null,
    Receiver_district nvarchar(50) null,
    Receiver_address nvarchar(500) null,
    Type nvarchar(50) null,
    Freight_payer nvarchar(50) null,
    Company_name nvarchar(100) null,
    Out_sid nvarchar(100) null,
    PostTime datetime null,
    Modified datetime null,
    Weight decimal(18,2) null,
    Price decimal(18,2) null,
    PostMemo nvarchar(500) null
);

create table TradeList (
    Tid bigint not null,
    ShopId bigint not null,
    OrdersType int null,
    Seller_nick nvarchar(100) null,
    Alipay_no nvarchar(100) null,
    Buyer_alipay_no nvarchar(100) null,
    Created datetime null,
    Pay_time datetime null,
    Consign_time datetime null,
    End_time datetime null,
    Modified datetime null,
    Status nvarchar(50) null,
    Total_fee decimal(18,2) null,
    Post_fee decimal(18,2) null,
    Payment decimal(18,2) null,
    Credit_card_fee decimal(18,2) null,
    Received_payment decimal(18,2) null,
    CostPrice decimal(18,2) null,
    Profits decimal(18,2) null,
    Post_Payment decimal(18,2) null,
    Weight decimal(18,2) null,
    Shipping_type nvarchar(50) null,
    Has_yfx nvarchar(10) null,
    Yfx_fee decimal(18,2) null,
    Buyer_nick nvarchar(100) null,
    Buyer_message nvarchar(1000) null,
    Buyer_memo nvarchar(1000) null,
    Seller_memo nvarchar(1000) null,
    Receiver_name nvarchar(100) null,
    Receiver_state nvarchar(50) null,
    Receiver_city nvarchar(50) null,
    Receiver_district nvarchar(50) null,
    Receiver_address nvarchar(500) null,
    Receiver_mobile nvarchar(50) null,
    Buyer_area nvarchar(100) null,
    Trade_from nvarchar(100) null,
    Discount_fee decimal(18,2) null,
    Seller_rate nvarchar(10) null,
    Buyer_rate nvarchar(10) null,
    Point_fee bigint null,
    Real_point_fee bigint null,
    Seller_flag bigint null,
    Receiver_phone nvarchar(50) null,
    Num_iid bigint null,
    Yfx_type nvarchar(50) null,
    Adjust_fee decimal(18,2) null,
    Buyer_obtain_point_fee bigint null,
    Commission_fee decimal(18,2) null,
    Seller_can_rate nvarchar(10) null,
    Company_name nvarchar(100) null,
    Out_sid nvarchar(100) null,
    Inventory_is_update int null,
    Rate_is_update int null
);

create table OrdersList (
    Tid bigint not null,
    Oid bigint not null,
    ShopId bigint not null,
    Seller_nick nvarchar(100) null,
    Created datetime null,
    Num_iid bigint null,
    Sku_id bigint null,
    Outer_iid nvarchar(100) null,
    Outer_sku_id nvarchar(100) null,
    Title nvarchar(200) null,
    Pic_path nvarchar(500) null,
    Price decimal(18,2) null,
    CostPrice decimal(18,2) null,
    Num bigint null,
    Weight decimal(18,2) null,
    Total_fee decimal(18,2) null,
    Payment decimal(18,2) null,
    Discount_fee decimal(18,2) null,
    Adjust_fee decimal(18,2) null,
    Sku_properties_name nvarchar(1000) null,
    Refund_id bigint null,
    Item_meal_id bigint null,
    Item_meal_name nvarchar(200) null,
    Status nvarchar(50) null,
    Refund_statue nvarchar(50) null
);
