-- The product's tables: every table and column that the five parts read or write.
-- Money as plain numeric (keeps the scale it was given), bit flags as integer, flags in config/user_enableapi as bit masks.
create table cyrifen_config (
  id serial primary key,
  config_enableapi integer not null default 0,
  config_bankprice numeric not null default 0,
  config_weburl varchar(200) not null default '',
  config_webtitle varchar(200) not null default '',
  config_description varchar(500) not null default '',
  config_keywords varchar(500) not null default '',
  config_webbottom text not null default '',
  config_kefu varchar(500) not null default '',
  config_moneyadd text not null default '',
  config_moneyaddtaobao text not null default '',
  config_msgdate timestamp not null default now()
);
insert into cyrifen_config (config_enableapi) values (0);

create table cyrifen_login (
  id serial primary key,
  login_code varchar(50) not null default '',
  login_name varchar(50) not null default '',
  login_pass varchar(200) not null default '',
  login_isok integer not null default 1,
  login_logindate timestamp,
  login_loginip varchar(50) not null default ''
);

create table cyrifen_user (
  id serial primary key,
  user_code varchar(50) not null default '',
  user_name varchar(50) not null default '',
  user_pass varchar(200) not null default '',
  user_paypass varchar(200) not null default '',
  user_parent varchar(50) not null default '',
  user_company varchar(200) not null default '',
  user_card varchar(50) not null default '',
  user_tel varchar(50) not null default '',
  user_qq varchar(50) not null default '',
  user_mail varchar(100) not null default '',
  user_address varchar(200) not null default '',
  user_zip varchar(20) not null default '',
  user_money numeric not null default 0,
  user_moneylock numeric not null default 0,
  user_moneyya numeric not null default 0,
  user_telmodel varchar(50) not null default '',
  user_bankprice numeric not null default 0,
  user_alipayprice numeric not null default 0,
  user_lifeprice numeric not null default 0,
  user_isok integer not null default 0,
  user_enableapi integer not null default 0,
  user_key varchar(100) not null default '',
  user_ip varchar(500) not null default '',
  user_regdate timestamp not null default now(),
  user_logindate timestamp,
  user_loginip varchar(50) not null default ''
);

create table cyrifen_telapi (
  id serial primary key,
  telapi_code varchar(50) not null default '',
  telapi_name varchar(100) not null default '',
  telapi_user varchar(100) not null default '',
  telapi_key varchar(200) not null default '',
  telapi_submiturl varchar(300) not null default '',
  telapi_searchurl varchar(300) not null default '',
  telapi_callbackurl varchar(300) not null default '',
  telapi_searchmoneyurl varchar(300) not null default '',
  telapi_extdata varchar(500) not null default '',
  telapi_isok integer not null default 1,
  telapi_money numeric not null default 0
);

create table cyrifen_lifeapi (
  id serial primary key,
  lifeapi_code varchar(50) not null default '',
  lifeapi_name varchar(100) not null default '',
  lifeapi_user varchar(100) not null default '',
  lifeapi_key varchar(200) not null default '',
  lifeapi_extdata varchar(500) not null default '',
  lifeapi_price numeric not null default 0,
  lifeapi_money numeric not null default 0
);

create table cyrifen_bankapi (
  id serial primary key,
  bankapi_code varchar(50) not null default '',
  bankapi_name varchar(100) not null default '',
  bankapi_user varchar(100) not null default '',
  bankapi_key varchar(500) not null default '',
  bankapi_submiturl varchar(300) not null default '',
  bankapi_returnurl varchar(300) not null default '',
  bankapi_callbackurl varchar(300) not null default '',
  bankapi_extdata varchar(500) not null default '',
  bankapi_price numeric not null default 0,
  bankapi_isok integer not null default 1,
  bankapi_money numeric not null default 0
);

create table cyrifen_telproduct (
  id serial primary key,
  telproduct_user varchar(50) not null default '',
  telproduct_operators varchar(50) not null default '',
  telproduct_province varchar(50) not null default '',
  telproduct_money numeric not null default 0,
  telproduct_price numeric not null default 0,
  telproduct_api varchar(500) not null default '',
  telproduct_apiname varchar(500) not null default '',
  telproduct_isok integer not null default 1,
  telproduct_isokgo integer not null default 1
);

create table cyrifen_telpriceinner (
  id serial primary key,
  telpriceinner_api varchar(50) not null default '',
  telpriceinner_operators varchar(50) not null default '',
  telpriceinner_province varchar(50) not null default '',
  telpriceinner_money numeric not null default 0,
  telpriceinner_price numeric not null default 0
);

create table cyrifen_lifeproduct (
  id serial primary key,
  lifeproduct_user varchar(50) not null default '',
  lifeproduct_type varchar(50) not null default '',
  lifeproduct_province varchar(50) not null default '',
  lifeproduct_city varchar(50) not null default '',
  lifeproduct_company varchar(200) not null default '',
  lifeproduct_api varchar(50) not null default '',
  lifeproduct_isok integer not null default 1
);

create table cyrifen_bankproduct (
  id serial primary key,
  bankproduct_user varchar(50) not null default '',
  bankproduct_code varchar(50) not null default '',
  bankproduct_name varchar(100) not null default '',
  bankproduct_price numeric not null default 0,
  bankproduct_api varchar(50) not null default '',
  bankproduct_isok integer not null default 1
);

-- statu: -1 exception, 0 waiting, 1 processing, 2 success, 3 failure, 4 partial refund
create table cyrifen_telorder (
  id serial primary key,
  telorder_orderno varchar(50) not null default '',
  telorder_serialno varchar(100) not null default '',
  telorder_apino varchar(100) not null default '',
  telorder_user varchar(50) not null default '',
  telorder_parent varchar(50) not null default '',
  telorder_operators varchar(50) not null default '',
  telorder_province varchar(50) not null default '',
  telorder_city varchar(50) not null default '',
  telorder_money numeric not null default 0,
  telorder_telno varchar(50) not null default '',
  telorder_api varchar(50) not null default '',
  telorder_apiall varchar(500) not null default '',
  telorder_apiallname varchar(500) not null default '',
  telorder_price numeric not null default 0,
  telorder_priceinner numeric not null default 0,
  telorder_fanli numeric not null default 0,
  telorder_lirun numeric not null default 0,
  telorder_callbackurl varchar(500) not null default '',
  telorder_statu integer not null default 0,
  telorder_islock integer not null default 0,
  telorder_iscallbak integer not null default 0,
  telorder_memo text default '',
  telorder_adddate timestamp not null default now(),
  telorder_editdate timestamp
);

create table cyrifen_lifeorder (
  id serial primary key,
  lifeorder_orderno varchar(50) not null default '',
  lifeorder_serialno varchar(100) not null default '',
  lifeorder_user varchar(50) not null default '',
  lifeorder_parent varchar(50) not null default '',
  lifeorder_type varchar(50) not null default '',
  lifeorder_province varchar(50) not null default '',
  lifeorder_city varchar(50) not null default '',
  lifeorder_company varchar(200) not null default '',
  lifeorder_userno varchar(100) not null default '',
  lifeorder_money numeric not null default 0,
  lifeorder_api varchar(50) not null default '',
  lifeorder_price numeric not null default 0,
  lifeorder_priceinner numeric not null default 0,
  lifeorder_fanli numeric not null default 0,
  lifeorder_lirun numeric not null default 0,
  lifeorder_callbackurl varchar(500) not null default '',
  lifeorder_statu integer not null default 0,
  lifeorder_islock integer not null default 0,
  lifeorder_memo text default '',
  lifeorder_adddate timestamp not null default now(),
  lifeorder_editdate timestamp
);

-- statu: 0 unpaid, 2 paid
create table cyrifen_bankorder (
  id serial primary key,
  bankorder_orderno varchar(50) not null default '',
  bankorder_serialno varchar(100) not null default '',
  bankorder_apino varchar(100) not null default '',
  bankorder_user varchar(50) not null default '',
  bankorder_parent varchar(50) not null default '',
  bankorder_money numeric not null default 0,
  bankorder_bank varchar(50) not null default '',
  bankorder_attach varchar(500) not null default '',
  bankorder_returnurl varchar(500) not null default '',
  bankorder_callbackurl varchar(500) not null default '',
  bankorder_api varchar(50) not null default '',
  bankorder_cost numeric not null default 0,
  bankorder_costget numeric not null default 0,
  bankorder_lirun numeric not null default 0,
  bankorder_fanli numeric not null default 0,
  bankorder_statu integer not null default 0,
  bankorder_adddate timestamp not null default now(),
  bankorder_editdate timestamp
);

-- ad_account: 9 life channels (ad_user = lifeapi_code), 10 bank channels (bankapi_code), 11 top-up channels (telapi_code),
-- 14 agents' user_money, 49 agents' user_moneylock (ad_user = user_code).
-- ad_money in, ad_moneyfu out, ad_usermount the user's or channel's balance after, ad_amount the account's total after.
create table cyrifen_accountdetial (
  id serial primary key,
  ad_account integer not null default 0,
  ad_user varchar(50) not null default '',
  ad_order varchar(50) not null default '',
  ad_type varchar(50) not null default '',
  ad_money numeric not null default 0,
  ad_moneyfu numeric not null default 0,
  ad_usermount numeric not null default 0,
  ad_amount numeric not null default 0,
  ad_login varchar(50) not null default '',
  ad_memo varchar(500) not null default '',
  ad_adddate timestamp not null default now()
);

create table cyrifen_tixian (
  id serial primary key,
  tixian_user varchar(50) not null default '',
  tixian_money numeric not null default 0,
  tixian_statu integer not null default 0,
  tixian_memo text default '',
  tixian_adddate timestamp not null default now(),
  tixian_editdate timestamp
);

create table cyrifen_mobile (
  id serial primary key,
  phoneno varchar(20) not null default '',
  province varchar(50) not null default '',
  pcity varchar(50) not null default '',
  cardp varchar(50) not null default ''
);

create table cyrifen_province2 (
  id serial primary key,
  province_name varchar(50) not null default ''
);

create table cyrifen_city (
  id serial primary key,
  city_name varchar(50) not null default '',
  city_areano varchar(20) not null default ''
);
