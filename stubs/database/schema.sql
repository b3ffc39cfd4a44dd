-- Stand-in for the Pulsar ERP Oracle schema (the tables the updater reads), run in database "PULSAR" by prepare.sh.
create table ga_aplikacje (
    nazwa_aplik varchar(60) primary key,
    czy_net     int
);
create table ga_wersje (
    id_wersji_pliku  int primary key,
    id_pliku         int not null,
    data_wersji      timestamp,
    rozmiar_wersji   bigint,
    opis             varchar(200),
    crc32h           varchar(8),
    md5h             varchar(32),
    zawartosc_wersji bytea
);
create table ga_pliki (
    id_pliku            int primary key,
    nazwa_pliku         varchar(200) not null,
    id_wersji_pliku_akt int,
    opis                varchar(200),
    nazwa_aplik         varchar(60) references ga_aplikacje,
    czynnosc            int
);
create table plt_sl_uzytkownicy (
    id_uzytkownika int primary key,
    login          varchar(60) not null,
    baza_nazwa     varchar(60)
);
grant select on ga_aplikacje, ga_wersje, ga_pliki, plt_sl_uzytkownicy to "PULSAR_UPDATE", "JKOWALSKI";
