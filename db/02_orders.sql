-- The order procedures as functions, with the parameter names their callers send.
-- Money: an agent's orders are paid from user_moneylock (ledger account 49); bank collections are paid into user_money (14);
-- channels' balances telapi_money (11), bankapi_money (10), lifeapi_money (9).

-- One ledger row; um is the party's balance after it (null: the account's total), ad_amount the account's total after it
-- (the sum of its parties' balances, or for a company account its last total moved by this row).
create function cyrifen_adadd(a integer, u varchar, o varchar, t varchar, m numeric, mf numeric, um numeric, lg varchar, me varchar) returns void language sql as $$
  insert into cyrifen_accountdetial (ad_account, ad_user, ad_order, ad_type, ad_money, ad_moneyfu, ad_usermount, ad_amount, ad_login, ad_memo)
  select a, u, o, t, m, mf, coalesce(um, total), total, lg, me from (select case a
    when 14 then (select sum(user_money) from cyrifen_user) when 49 then (select sum(user_moneylock) from cyrifen_user)
    when 11 then (select sum(telapi_money) from cyrifen_telapi) when 10 then (select sum(bankapi_money) from cyrifen_bankapi)
    when 9 then (select sum(lifeapi_money) from cyrifen_lifeapi)
    else coalesce((select ad_amount from cyrifen_accountdetial where ad_account = a order by id desc limit 1), 0) + m - mf end total) x
$$;

-- Takes the price from the agent's balance (less the deposit) and adds the order waiting (0). 1 done, 0 refused.
create function cyrifen_telorderadd(telorder_user varchar, telorder_money numeric, telorder_telno varchar default '',
  telorder_operators varchar default '', telorder_province varchar default '', telorder_city varchar default '',
  telorder_orderno varchar default '', telorder_serialno varchar default '', telorder_api varchar default '',
  telorder_apiall varchar default '', telorder_apiallname varchar default '', telorder_price numeric default 0,
  telorder_priceinner numeric default 0, telorder_fanli numeric default 0, telorder_parent varchar default '',
  telorder_lirun numeric default 0, telorder_callbackurl varchar default '') returns integer language plpgsql as $$
#variable_conflict use_variable
declare f alias for telorder_price; ono varchar := coalesce(nullif(telorder_orderno, ''), to_char(clock_timestamp(), 'YYYYMMDDHH24MISSUS')); bal numeric;
begin
  if coalesce(telorder_serialno, '') <> '' and exists (select 1 from cyrifen_telorder t where t.telorder_serialno = cyrifen_telorderadd.telorder_serialno) then return 0; end if;
  update cyrifen_user u set user_moneylock = u.user_moneylock - coalesce(f, 0)
    where u.user_code = cyrifen_telorderadd.telorder_user and u.user_moneylock - u.user_moneyya >= coalesce(f, 0) returning u.user_moneylock into bal;
  if not found then return 0; end if;
  insert into cyrifen_telorder (telorder_orderno, telorder_serialno, telorder_user, telorder_parent, telorder_operators, telorder_province,
    telorder_city, telorder_money, telorder_telno, telorder_api, telorder_apiall, telorder_apiallname, telorder_price, telorder_priceinner,
    telorder_fanli, telorder_lirun, telorder_callbackurl)
  values (ono, coalesce(telorder_serialno, ''), telorder_user, coalesce(telorder_parent, ''), coalesce(telorder_operators, ''),
    coalesce(telorder_province, ''), coalesce(telorder_city, ''), telorder_money, coalesce(telorder_telno, ''), coalesce(telorder_api, ''),
    coalesce(telorder_apiall, ''), coalesce(telorder_apiallname, ''), coalesce(f, 0), coalesce(telorder_priceinner, 0),
    coalesce(telorder_fanli, 0), coalesce(telorder_lirun, 0), coalesce(telorder_callbackurl, ''));
  perform cyrifen_adadd(49, telorder_user, ono, '话费充值', 0, coalesce(f, 0), bal, 'system', '话费充值 ' || coalesce(telorder_telno, '') || ' 面额' || telorder_money);
  return 1;
end $$;

-- Sets the status once an order is still open (not 2, 3, 4), appends the memo and releases the lock.
-- 3 gives the price back; 2 pays the parent's rebate and takes the inner price from the channel. 1 done, 0 not.
create function cyrifen_telordercomplete(id integer, statu integer, memo text default '', apino varchar default null) returns integer language plpgsql as $$
declare o cyrifen_telorder; bal numeric;
begin
  select * into o from cyrifen_telorder t where t.id = cyrifen_telordercomplete.id for update;
  if not found or o.telorder_statu in (2, 3, 4) then return 0; end if;
  update cyrifen_telorder t set telorder_statu = statu, telorder_islock = 0, telorder_editdate = now(),
    telorder_memo = coalesce(t.telorder_memo, '') || coalesce(memo, ''), telorder_apino = coalesce(nullif(apino, ''), t.telorder_apino)
    where t.id = o.id;
  if statu = 3 then
    update cyrifen_user set user_moneylock = user_moneylock + o.telorder_price where user_code = o.telorder_user returning user_moneylock into bal;
    if found then perform cyrifen_adadd(49, o.telorder_user, o.telorder_orderno, '话费退款', o.telorder_price, 0, bal, 'system', '话费充值失败退款 ' || o.telorder_telno || ' 面额' || o.telorder_money); end if;
  elsif statu = 2 then
    if o.telorder_parent <> '' and o.telorder_fanli <> 0 then
      update cyrifen_user set user_moneylock = user_moneylock + o.telorder_fanli where user_code = o.telorder_parent returning user_moneylock into bal;
      if found then perform cyrifen_adadd(49, o.telorder_parent, o.telorder_orderno, '话费返利', o.telorder_fanli, 0, bal, 'system', '下级话费充值返利 ' || o.telorder_user); end if;
    end if;
    update cyrifen_telapi set telapi_money = telapi_money - o.telorder_priceinner where telapi_code = o.telorder_api returning telapi_money into bal;
    if found then perform cyrifen_adadd(11, o.telorder_api, o.telorder_orderno, '话费充值', 0, o.telorder_priceinner, bal, 'system', '话费充值 ' || o.telorder_telno || ' 面额' || o.telorder_money); end if;
  end if;
  return 1;
end $$;

-- The service's send loop: waiting, unlocked orders, handed out once (processing, locked).
create function cyrifen_telordergetsend() returns setof cyrifen_telorder language sql as $$
  update cyrifen_telorder t set telorder_statu = 1, telorder_islock = 1, telorder_editdate = now()
  where t.id in (select id from cyrifen_telorder where telorder_statu = 0 and telorder_islock = 0 order by id limit 50 for update skip locked)
  returning t.*
$$;

-- The search loop: processing orders released by the send reply at least 5 s ago, or left locked for a minute
-- (a search still pending or a send that never answered); each handed out once per turn (locked, editdate now).
create function cyrifen_telordergetsearch() returns setof cyrifen_telorder language sql as $$
  update cyrifen_telorder t set telorder_islock = 1, telorder_editdate = now()
  where t.id in (select id from cyrifen_telorder where telorder_statu = 1
    and ((telorder_islock = 0 and telorder_editdate < now() - interval '5 seconds') or telorder_editdate < now() - interval '1 minute')
    order by id limit 50 for update skip locked)
  returning t.*
$$;

-- The callback loop: finished orders with a callback URL not yet called back, handed out (locked, hand-out time noted);
-- one whose callback failed (still locked) is handed out again a minute later.
create function cyrifen_telordergetcallback() returns setof cyrifen_telorder language sql as $$
  update cyrifen_telorder t set telorder_islock = 1, telorder_editdate = now()
  where t.id in (select id from cyrifen_telorder where telorder_statu in (2, 3) and telorder_iscallbak = 0
    and (telorder_islock = 0 or telorder_editdate < now() - interval '1 minute')
    and telorder_callbackurl <> '' order by id limit 50 for update skip locked)
  returning t.*
$$;

-- As TelOrderAdd: the price (money times the agent's rate) from user_moneylock.
create function cyrifen_lifeorderadd(lifeorder_user varchar, lifeorder_money numeric, lifeorder_type varchar default '',
  lifeorder_province varchar default '', lifeorder_city varchar default '', lifeorder_company varchar default '',
  lifeorder_userno varchar default '', lifeorder_orderno varchar default '', lifeorder_serialno varchar default '',
  lifeorder_api varchar default '', lifeorder_price numeric default 0, lifeorder_priceinner numeric default 0,
  lifeorder_fanli numeric default 0, lifeorder_parent varchar default '', lifeorder_lirun numeric default 0,
  lifeorder_callbackurl varchar default '') returns integer language plpgsql as $$
#variable_conflict use_variable
declare f alias for lifeorder_price; ono varchar := coalesce(nullif(lifeorder_orderno, ''), to_char(clock_timestamp(), 'YYYYMMDDHH24MISSUS')); bal numeric;
begin
  if coalesce(lifeorder_serialno, '') <> '' and exists (select 1 from cyrifen_lifeorder t where t.lifeorder_serialno = cyrifen_lifeorderadd.lifeorder_serialno) then return 0; end if;
  update cyrifen_user u set user_moneylock = u.user_moneylock - coalesce(f, 0)
    where u.user_code = cyrifen_lifeorderadd.lifeorder_user and u.user_moneylock >= coalesce(f, 0) returning u.user_moneylock into bal;
  if not found then return 0; end if;
  insert into cyrifen_lifeorder (lifeorder_orderno, lifeorder_serialno, lifeorder_user, lifeorder_parent, lifeorder_type, lifeorder_province,
    lifeorder_city, lifeorder_company, lifeorder_userno, lifeorder_money, lifeorder_api, lifeorder_price, lifeorder_priceinner,
    lifeorder_fanli, lifeorder_lirun, lifeorder_callbackurl)
  values (ono, coalesce(lifeorder_serialno, ''), lifeorder_user, coalesce(lifeorder_parent, ''), coalesce(lifeorder_type, ''),
    coalesce(lifeorder_province, ''), coalesce(lifeorder_city, ''), coalesce(lifeorder_company, ''), coalesce(lifeorder_userno, ''),
    lifeorder_money, coalesce(lifeorder_api, ''), coalesce(f, 0), coalesce(lifeorder_priceinner, 0), coalesce(lifeorder_fanli, 0),
    coalesce(lifeorder_lirun, 0), coalesce(lifeorder_callbackurl, ''));
  perform cyrifen_adadd(49, lifeorder_user, ono, '生活缴费', 0, coalesce(f, 0), bal, 'system', '生活缴费 ' || coalesce(lifeorder_company, '') || ' ' || coalesce(lifeorder_userno, '') || ' 金额' || lifeorder_money);
  return 1;
end $$;

-- As TelOrderComplete, for bill-payment orders (channel account 9).
create function cyrifen_lifeordercomplete(id integer, statu integer, memo text default '') returns integer language plpgsql as $$
declare o cyrifen_lifeorder; bal numeric;
begin
  select * into o from cyrifen_lifeorder t where t.id = cyrifen_lifeordercomplete.id for update;
  if not found or o.lifeorder_statu in (2, 3, 4) then return 0; end if;
  update cyrifen_lifeorder t set lifeorder_statu = statu, lifeorder_islock = 0, lifeorder_editdate = now(),
    lifeorder_memo = coalesce(t.lifeorder_memo, '') || coalesce(memo, '') where t.id = o.id;
  if statu = 3 then
    update cyrifen_user set user_moneylock = user_moneylock + o.lifeorder_price where user_code = o.lifeorder_user returning user_moneylock into bal;
    if found then perform cyrifen_adadd(49, o.lifeorder_user, o.lifeorder_orderno, '缴费退款', o.lifeorder_price, 0, bal, 'system', '生活缴费失败退款 ' || o.lifeorder_userno || ' 金额' || o.lifeorder_money); end if;
  elsif statu = 2 then
    if o.lifeorder_parent <> '' and o.lifeorder_fanli <> 0 then
      update cyrifen_user set user_moneylock = user_moneylock + o.lifeorder_fanli where user_code = o.lifeorder_parent returning user_moneylock into bal;
      if found then perform cyrifen_adadd(49, o.lifeorder_parent, o.lifeorder_orderno, '缴费返利', o.lifeorder_fanli, 0, bal, 'system', '下级生活缴费返利 ' || o.lifeorder_user); end if;
    end if;
    update cyrifen_lifeapi set lifeapi_money = lifeapi_money - o.lifeorder_priceinner where lifeapi_code = o.lifeorder_api returning lifeapi_money into bal;
    if found then perform cyrifen_adadd(9, o.lifeorder_api, o.lifeorder_orderno, '生活缴费', 0, o.lifeorder_priceinner, bal, 'system', '生活缴费 ' || o.lifeorder_userno || ' 金额' || o.lifeorder_money); end if;
  end if;
  return 1;
end $$;

-- A bank payment waiting (0) for the gateway. 1 done, 0 for a serial number already used.
create function cyrifen_bankorderadd(bankorder_orderno varchar, bankorder_serialno varchar, bankorder_user varchar, bankorder_money numeric,
  bankorder_bank varchar default '', bankorder_attach varchar default '', bankorder_returnurl varchar default '',
  bankorder_callbackurl varchar default '', bankorder_api varchar default '', bankorder_costget numeric default 0,
  bankorder_cost numeric default 0, bankorder_lirun numeric default 0, bankorder_fanli numeric default 0,
  bankorder_parent varchar default '') returns integer language plpgsql as $$
#variable_conflict use_variable
begin
  if exists (select 1 from cyrifen_bankorder t where t.bankorder_serialno = cyrifen_bankorderadd.bankorder_serialno) then return 0; end if;
  insert into cyrifen_bankorder (bankorder_orderno, bankorder_serialno, bankorder_user, bankorder_money, bankorder_bank, bankorder_attach,
    bankorder_returnurl, bankorder_callbackurl, bankorder_api, bankorder_costget, bankorder_cost, bankorder_lirun, bankorder_fanli, bankorder_parent)
  values (bankorder_orderno, bankorder_serialno, bankorder_user, bankorder_money, coalesce(bankorder_bank, ''), coalesce(bankorder_attach, ''),
    coalesce(bankorder_returnurl, ''), coalesce(bankorder_callbackurl, ''), coalesce(bankorder_api, ''), coalesce(bankorder_costget, 0),
    coalesce(bankorder_cost, 0), coalesce(bankorder_lirun, 0), coalesce(bankorder_fanli, 0), coalesce(bankorder_parent, ''));
  return 1;
end $$;

-- The gateway paid it: once, status 2; the agent's settlement (cost) and the parent's rebate into user_money,
-- the channel's settlement (costget) into bankapi_money. 1 done, 0 unknown or already paid.
create function cyrifen_bankordercomplete(bankorder_orderno varchar, bankorder_apino varchar default '') returns integer language plpgsql as $$
declare o cyrifen_bankorder; bal numeric;
begin
  select * into o from cyrifen_bankorder t where t.bankorder_orderno = cyrifen_bankordercomplete.bankorder_orderno for update;
  if not found or o.bankorder_statu = 2 then return 0; end if;
  update cyrifen_bankorder t set bankorder_statu = 2, bankorder_editdate = now(), bankorder_apino = coalesce(cyrifen_bankordercomplete.bankorder_apino, '')
    where t.id = o.id;
  update cyrifen_user set user_money = user_money + o.bankorder_cost where user_code = o.bankorder_user returning user_money into bal;
  if found then perform cyrifen_adadd(14, o.bankorder_user, o.bankorder_orderno, '网银代收', o.bankorder_cost, 0, bal, 'system', '网银代收 ' || o.bankorder_bank || ' 金额' || o.bankorder_money); end if;
  if o.bankorder_parent <> '' and o.bankorder_fanli <> 0 then
    update cyrifen_user set user_money = user_money + o.bankorder_fanli where user_code = o.bankorder_parent returning user_money into bal;
    if found then perform cyrifen_adadd(14, o.bankorder_parent, o.bankorder_orderno, '代收返利', o.bankorder_fanli, 0, bal, 'system', '下级网银代收返利 ' || o.bankorder_user); end if;
  end if;
  update cyrifen_bankapi set bankapi_money = bankapi_money + o.bankorder_costget where bankapi_code = o.bankorder_api returning bankapi_money into bal;
  if found then perform cyrifen_adadd(10, o.bankorder_api, o.bankorder_orderno, '网银代收', o.bankorder_costget, 0, bal, 'system', '网银代收 ' || o.bankorder_user || ' 金额' || o.bankorder_money); end if;
  return 1;
end $$;

-- The admin's alert since its last call: 1 a top-up order in exception, 4 a bill-payment order waiting or in exception,
-- 3 a bank payment paid, 2 a bank payment added; 0 nothing.
create function cyrifen_getsystemmsg() returns integer language plpgsql as $$
declare last timestamp; r integer := 0;
begin
  select config_msgdate into last from cyrifen_config order by id limit 1 for update;
  r := case when exists (select 1 from cyrifen_telorder where telorder_statu = -1) then 1
    when exists (select 1 from cyrifen_lifeorder where lifeorder_statu in (-1, 0)) then 4
    when exists (select 1 from cyrifen_bankorder where bankorder_statu = 2 and bankorder_editdate > last) then 3
    when exists (select 1 from cyrifen_bankorder where bankorder_adddate > last) then 2 else 0 end;
  update cyrifen_config set config_msgdate = now();
  return r;
end $$;
