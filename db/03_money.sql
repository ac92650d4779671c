-- Money and product procedures (SQL Server stored procedures of the product, as PostgreSQL functions).
-- Ledger accounts in cyrifen_accountdetial: 14 agent money (user_money), 49 agent locked money (user_moneylock),
-- 9 bill channels (lifeapi_money), 10 bank channels (bankapi_money), 11 top-up channels (telapi_money);
-- any other ad_account is one of the company's own accounts, whose balance is the sum of its rows.

-- One ledger row through cyrifen_adadd (02_orders.sql): m > 0 goes to ad_money, m < 0 to ad_moneyfu;
-- bal is the party's balance after (null: the account's total).
create function cyrifen_adwrite(ord varchar, acc int, usr varchar, m numeric, bal numeric, lg varchar, mm varchar) returns void language sql as $$
  select cyrifen_adadd(acc, usr, ord, '', greatest(m, 0), greatest(-m, 0), bal, lg, mm);
$$;

create function cyrifen_adorder() returns varchar language sql as $$
  select to_char(clock_timestamp(), 'YYYYMMDDHH24MISSMS') || lpad(floor(random() * 1000)::int::text, 3, '0');
$$;

-- A user's balance (acc 14: user_money, 49: user_moneylock) changes by m, never below 0; the company account cacc moves with it.
create function cyrifen_usermoney(acc int, usr varchar, m numeric, lg varchar, cacc int, mm varchar) returns int language plpgsql as $$
declare b numeric; o varchar := cyrifen_adorder();
begin
  if coalesce(m, 0) = 0 then return 0; end if;
  if acc = 14 then
    update cyrifen_user set user_money = user_money + m where user_code = usr and user_money + m >= 0 returning user_money into b;
  else
    update cyrifen_user set user_moneylock = user_moneylock + m where user_code = usr and user_moneylock + m >= 0 returning user_moneylock into b;
  end if;
  if not found then return 0; end if;
  perform cyrifen_adwrite(o, acc, usr, m, b, lg, mm);
  if cacc is not null then perform cyrifen_adwrite(o, cacc, usr, m, null, lg, mm); end if;
  return 1;
end $$;

-- A channel's money (acc 9 lifeapi, 10 bankapi, 11 telapi) changes by m, never below 0; the company account cacc takes -m.
create function cyrifen_apimoney(acc int, api varchar, m numeric, lg varchar, cacc int, mm varchar) returns int language plpgsql as $$
declare b numeric; o varchar := cyrifen_adorder();
begin
  if coalesce(m, 0) = 0 then return 0; end if;
  if acc = 9 then
    update cyrifen_lifeapi set lifeapi_money = lifeapi_money + m where lifeapi_code = api and lifeapi_money + m >= 0 returning lifeapi_money into b;
  elsif acc = 10 then
    update cyrifen_bankapi set bankapi_money = bankapi_money + m where bankapi_code = api and bankapi_money + m >= 0 returning bankapi_money into b;
  else
    update cyrifen_telapi set telapi_money = telapi_money + m where telapi_code = api and telapi_money + m >= 0 returning telapi_money into b;
  end if;
  if not found then return 0; end if;
  perform cyrifen_adwrite(o, acc, api, m, b, lg, mm);
  if cacc is not null then perform cyrifen_adwrite(o, cacc, api, -m, null, lg, mm); end if;
  return 1;
end $$;

-- Company account chu gives mc, account ru takes mr: two rows under one ledger order number.
create function cyrifen_admove(mc numeric, mr numeric, lg varchar, chu int, ru int, mm varchar) returns int language plpgsql as $$
declare o varchar := cyrifen_adorder();
begin
  if not (mc > 0 and mr > 0) or chu = ru then return 0; end if;
  perform cyrifen_adwrite(o, chu, '', -mc, null, lg, mm);
  perform cyrifen_adwrite(o, ru, '', mr, null, lg, mm);
  return 1;
end $$;

-- A withdrawal's status and memo line; reaching 2 (done) takes its amount from the user's money, once.
create function cyrifen_TiXianComplete(statu int, id int, memo varchar) returns int language plpgsql as $$
declare t record;
begin
  select * into t from cyrifen_tixian x where x.id = $2 for update;
  if not found or t.tixian_statu = 2 then return 0; end if;
  if $1 = 2 and cyrifen_usermoney(14, t.tixian_user, -t.tixian_money, split_part(rtrim($3, E'\n'), E'\t', 3), null, '提现') = 0 then return 0; end if;
  update cyrifen_tixian x set tixian_statu = $1, tixian_editdate = now(), tixian_memo = coalesce(tixian_memo, '') || $3 where x.id = $2;
  return 1;
end $$;

create function cyrifen_MoneyModi("user" varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select cyrifen_usermoney(14, $1, $2, $3, $4, $5);
$$;

create function cyrifen_MoneyLockModi("user" varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select cyrifen_usermoney(49, $1, $2, $3, $4, $5);
$$;

create function cyrifen_MoneyLockAdd("user" varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select case when $2 > 0 then cyrifen_usermoney(49, $1, $2, $3, $4, $5) else 0 end;
$$;

create function cyrifen_MoneyMove(money numeric, login varchar, ad_account_chu int, ad_account_ru int) returns int language sql as $$
  select cyrifen_admove($1, $1, $2, $3, $4, '转账');
$$;

create function cyrifen_MoneySend(money numeric, login varchar, ad_account_chu int, ad_account_ru int) returns int language sql as $$
  select cyrifen_admove($1, $1, $2, $3, $4, '划款');
$$;

create function cyrifen_MoneyFund(money numeric, login varchar, ad_account_chu int, ad_account_ru int) returns int language sql as $$
  select cyrifen_admove($1, $1, $2, $3, $4, '资金调拨');
$$;

create function cyrifen_MoneyPingzheng(money_chu numeric, money_ru numeric, login varchar, ad_account_chu int, ad_account_ru int) returns int language sql as $$
  select cyrifen_admove($1, $2, $3, $4, $5, '凭证');
$$;

create function cyrifen_BankApiMoneyModi(bankapi varchar, money numeric, login varchar, memo varchar) returns int language sql as $$
  select cyrifen_apimoney(10, $1, $2, $3, null, $4);
$$;

-- A withdrawal from a bank channel into company account ad_account: refused above the channel's money.
create function cyrifen_BankApiTX(bankapi varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select case when $2 > 0 then cyrifen_apimoney(10, $1, -$2, $3, $4, $5) else 0 end;
$$;

create function cyrifen_TelApiMoneyModi(telapi varchar, money numeric, login varchar, memo varchar) returns int language sql as $$
  select cyrifen_apimoney(11, $1, $2, $3, null, $4);
$$;

create function cyrifen_TelApiAdd(telapi varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select case when $2 > 0 then cyrifen_apimoney(11, $1, $2, $3, $4, $5) else 0 end;
$$;

create function cyrifen_LifeApiMoneyModi(lifeapi varchar, money numeric, login varchar, memo varchar) returns int language sql as $$
  select cyrifen_apimoney(9, $1, $2, $3, null, $4);
$$;

create function cyrifen_LifeApiAdd(lifeapi varchar, money numeric, login varchar, ad_account int, memo varchar) returns int language sql as $$
  select case when $2 > 0 then cyrifen_apimoney(9, $1, $2, $3, $4, $5) else 0 end;
$$;

-- Products: the row for (user, operators, province, money), or for every province in cyrifen_province2 when province is ''.
create function cyrifen_TelProductUpdate(telproduct_user varchar, telproduct_operators varchar, telproduct_money numeric, telproduct_price numeric,
  telproduct_province varchar default '', telproduct_isok int default 1) returns int language plpgsql as $$
declare n int; k int;
begin
  update cyrifen_telproduct p set telproduct_price = $4, telproduct_isok = $6
  where p.telproduct_user = $1 and p.telproduct_operators = $2 and p.telproduct_money = $3 and $5 in ('', p.telproduct_province);
  get diagnostics n = row_count;
  insert into cyrifen_telproduct(telproduct_user, telproduct_operators, telproduct_province, telproduct_money, telproduct_price, telproduct_isok, telproduct_api, telproduct_apiname, telproduct_isokgo)
  select $1, $2, v, $3, $4, $6, '', '', 0
  from (select province_name v from cyrifen_province2 where $5 = '' union select $5 where $5 <> '') s
  where not exists (select 1 from cyrifen_telproduct p where p.telproduct_user = $1 and p.telproduct_operators = $2 and p.telproduct_money = $3 and p.telproduct_province = v);
  get diagnostics k = row_count;
  return n + k;
end $$;

-- The channels (codes joined by ',', tried in that order) of existing products; their names go to telproduct_apiname.
create function cyrifen_TelProductUpdateApi(telproduct_user varchar, telproduct_operators varchar, telproduct_money numeric, telproduct_api varchar,
  telproduct_province varchar default '', telproduct_isokgo int default 1) returns int language plpgsql as $$
declare n int;
begin
  update cyrifen_telproduct p set telproduct_api = $4, telproduct_isokgo = $6,
    telproduct_apiname = coalesce((select string_agg(coalesce(telapi_name, c), ',' order by i) from unnest(string_to_array($4, ',')) with ordinality u(c, i)
      left join cyrifen_telapi on telapi_code = c), '')
  where p.telproduct_user = $1 and p.telproduct_operators = $2 and p.telproduct_money = $3 and $5 in ('', p.telproduct_province);
  get diagnostics n = row_count;
  return n;
end $$;

-- A channel's purchase price for (operators, province, money), or for every province when province is ''.
create function cyrifen_TelPriceInnerUpdate(telpriceinner_api varchar, telpriceinner_operators varchar, telpriceinner_money numeric, telpriceinner_price numeric,
  telpriceinner_province varchar default '') returns int language plpgsql as $$
declare n int; k int;
begin
  update cyrifen_telpriceinner p set telpriceinner_price = $4
  where p.telpriceinner_api = $1 and p.telpriceinner_operators = $2 and p.telpriceinner_money = $3 and $5 in ('', p.telpriceinner_province);
  get diagnostics n = row_count;
  insert into cyrifen_telpriceinner(telpriceinner_api, telpriceinner_operators, telpriceinner_province, telpriceinner_money, telpriceinner_price)
  select $1, $2, v, $3, $4
  from (select province_name v from cyrifen_province2 where $5 = '' union select $5 where $5 <> '') s
  where not exists (select 1 from cyrifen_telpriceinner p where p.telpriceinner_api = $1 and p.telpriceinner_operators = $2 and p.telpriceinner_money = $3 and p.telpriceinner_province = v);
  get diagnostics k = row_count;
  return n + k;
end $$;
