-- Schema and seed rows of the renrilix_online database; loaded into a fresh database by scripts/start.
create table clients (
    id_clients int primary key,
    name text not null
);

create table epayment_system (
    id_epayment_system int primary key,
    name text not null,
    http text
);

-- a client's account in a payment system; key tells acquiring merchants (MERCHANT) from QIWI shops (QIWI_INFO)
create table epayment_client (
    id_epayment_clients serial primary key,
    id_clients int not null references clients,
    id_epayment_system int not null references epayment_system,
    key text not null default 'MERCHANT',
    login text,
    pass text,
    payment_url text,
    shop_id text,
    api_id text,
    api_password text,
    max_id int not null default 0
);

-- one payment; id_epayment_state: 0 created, 2 paid, 4 complete, 6 failed
create table epayment_balance (
    id_epayment_balance serial primary key,
    id_epayment_clients int not null references epayment_client,
    summa_rur numeric(14, 2) not null,
    return_summa_rur numeric(14, 2) not null default 0,
    return_payment_date_time timestamp,
    payment_type text,
    id_epayment_state int not null default 0,
    order_number text,
    order_id text,
    id_statement text,
    invoice_id bigint,
    comment text,
    phone text,
    ip text,
    cardholder_name text,
    pan text,
    expiration int,
    tid bigint,
    is_test boolean not null default false,
    lifetime timestamp,
    created timestamp not null default localtimestamp,
    payment_date_time timestamp
);

-- refund requests; id_refund is the client order id sent to the payment system
create table epayment_refund (
    id_refund bigserial primary key,
    id_epayment_balance int not null references epayment_balance,
    amount numeric(14, 2) not null,
    returned boolean not null default false,
    response text,
    created timestamp not null default localtimestamp
);

create table alfa_client (
    id_clients int primary key references clients,
    id_invtype int not null,
    code text,
    reason text,
    max_id int not null default 0
);

create table banners (
    id_banner int primary key,
    name text not null
);

create table banner_views (
    id serial primary key,
    ip text, city_id int, pokazov int, yyyy int, mm int, dd int, hour int, minute int,
    page text, id_banner int, client int, place int
);

create table bot_counter (like banner_views including all);

create table banner_clicks (
    id serial primary key,
    id_banner int,
    url text,
    ip text,
    created timestamp not null default localtimestamp
);

-- RSA public key (hex modulus and exponent) that signs the tokens of an audience; scripts/start adds the row
create table jwt_audience (
    audience text primary key,
    rsa_modulus text not null,
    rsa_exponent text not null default '010001'
);

insert into clients values (1, 'Партнер 1'), (2, 'Партнер 2');

insert into epayment_system values
    (5, 'Эквайринг', 'http://127.0.0.1:8090/payment/rest/'),
    (9, 'Яндекс.Деньги', 'http://127.0.0.1:8090/yamoney/'),
    (11, 'QIWI', 'http://127.0.0.1:8090/qiwi/'),
    (17, 'Эквайринг Сбербанка (Apple Pay)', 'http://127.0.0.1:8090/payment/rest/'),
    (20, 'WebPay', 'http://127.0.0.1:8090/webpay/'),
    (21, 'Альфа-Клик', 'http://127.0.0.1:8090/alfa/');

insert into epayment_client (id_epayment_clients, id_clients, id_epayment_system, key, login, pass, payment_url, shop_id, api_id, api_password) values
    (1, 1, 5, 'MERCHANT', 'partner1-api', 'partner1-pass', 'http://127.0.0.1:8090/payment/rest/', null, null, null),
    (2, 1, 17, 'MERCHANT', 'partner1-sber', 'sber1-pass', 'http://127.0.0.1:8090/payment/rest/', null, null, null),
    (3, 1, 11, 'QIWI_INFO', null, null, null, '424242', 'qiwi-api-1', 'qiwi-pass-1'),
    (4, 1, 9, 'MERCHANT', null, null, null, '55555', null, null),
    (5, 1, 20, 'MERCHANT', null, null, null, null, null, null),
    (6, 1, 21, 'MERCHANT', null, null, null, null, null, null),
    (7, 2, 5, 'MERCHANT', 'partner2-api', 'partner2-pass', 'http://127.0.0.1:8090/payment/rest/', null, null, null);
select setval('epayment_client_id_epayment_clients_seq', 100);

-- a Yandex.Money wallet payment of client 1 (invoice 2000000001, 500 roubles)
insert into epayment_balance (id_epayment_balance, id_epayment_clients, summa_rur, payment_type, id_epayment_state, invoice_id, comment, payment_date_time)
values (1, 4, 500.00, 'PC', 2, 2000000001, 'Возврат по заявке партнера', localtimestamp - interval '1 day');
select setval('epayment_balance_id_epayment_balance_seq', 100);

insert into alfa_client values (1, 3, 'ООО Партнер 1', 'Оплата заказа', 0);

insert into banners values (1, 'Главная, верх'), (2, 'Прайс, справа'), (3, 'Заказы'), (1000, 'Метка бота');
