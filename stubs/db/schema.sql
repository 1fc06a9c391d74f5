/* Stand-in for the back office's database: the tables, columns, defaults, procedures and
   triggers that the app's SQL uses, and nothing else. stubs/db/setup runs
   it with isql-fb on a new UTF8 database, then seed.sql.

   Names are unquoted, so Firebird keeps them in upper case; the app reads them in lower case,
   which DataTable allows. Procedures are called with CommandType.StoredProcedure and their
   inputs bound by position, so their input names are free (p_...): FirebirdClient runs
   "EXECUTE PROCEDURE name(...)" for ExecuteScalar/ExecuteNonQuery and
   "SELECT * FROM name(...)" for a reader or a data adapter. */

set sql dialect 3;

/* ---------------------------------------------------------------------------------------------
   Settings: one row. The flags hold '1', 'true' or 'da' for yes (Global.ParseBoolObject). */
create table config (
    allow_negative_stock            varchar(10),
    show_negative_stock             varchar(10),
    afiseaza_doar_ultima_gestiune   varchar(10),
    mod_sortare_articole            integer,        /* 0 = by name, else priority then name */
    leave_table_after_valid_order   varchar(10),
    accept_payment_without_order    varchar(10),
    leave_table_after_fiscalreceipt varchar(10),
    enable_sounds                   varchar(10)
);

/* ---------------------------------------------------------------------------------------------
   Waiters, and their rights (User.LoadUser). parola is '#' + Global.EncryptStringAES(password,
   Global.EncryptedKey); tip 'Administrator' makes an admin. */
create table ospatari (
    cod                       integer,
    nume                      varchar(50),
    username                  varchar(30),
    parola                    varchar(100),
    tip                       varchar(30),
    cnp                       varchar(13),
    buletin                   varchar(20),
    politie                   varchar(50),
    start_restaurant          smallint,
    end_restaurant            smallint,
    end_program               smallint,
    acces_mese                smallint,
    vinde_articol             smallint,
    anuleaza_articol          smallint,
    anuleaza_comanda          smallint,
    discount_adaos            smallint,
    bon_fiscal                smallint,
    bon_fiscal2               smallint,
    genereaza_factura         smallint,
    istoric_full              smallint,
    start_livrari             smallint,
    modifica_pret             smallint,
    cash_in                   smallint,
    cash_out                  smallint,
    raport_z                  smallint,
    anuleaza_comanda_incasata smallint,
    transfera_produse         smallint,
    transfera_comanda         smallint,
    print_comanda_ferma2      smallint,
    print_nota_plata          smallint,
    poate_incasa_comanda      smallint,
    poate_incasa_pe_protocol  smallint,
    acces_total_mese          smallint,
    istoric_masa              smallint,
    print_raport_incasari     smallint,
    depasire_plafon_bf        smallint,
    alte_modalitati_plata     smallint,
    checkin_alta_zi           smallint
);

/* Menu rights; the kitchen monitor needs meniu = 'toolStripMenuItem_MonitorizareComenzi'. */
create table ospatari_drepturi (
    cod_ospatar integer,
    meniu       varchar(100),
    acces       smallint
);

/* What is blocked for a waiter: article groups and stock locations. */
create table ospatari_grupe (
    cod_ospatar integer,
    cod_grupa   varchar(20)
);

create table ospatari_gestiuni (
    cod_ospatar  integer,
    cod_gestiune varchar(20)
);

/* The tables a waiter may serve (GetMeseLocatie.has_acces). */
create table mese_ospatari (
    cod_ospatar integer,
    cod_masa    integer
);

/* ---------------------------------------------------------------------------------------------
   Articles: one row per (cod, cod_gestiune). */
create table articole (
    cod               varchar(20),
    denumire          varchar(100),
    um                varchar(10),
    tva               integer,
    pret              numeric(15,4),
    pret_tva          numeric(15,4),
    tip               varchar(10),
    den_tip           varchar(50),
    cont_ven          varchar(20),
    cont_che          varchar(20),
    cod_gestiune      varchar(20),
    denumire_gestiune varchar(50),
    stoc              numeric(15,3),
    stoc_tmp          numeric(15,3),
    cod_grupa         varchar(20),
    cod_bare          varchar(30),
    aprovizionabil    smallint,
    produs            smallint,
    nestocat          smallint,
    brut              numeric(15,3),
    cod_plu           varchar(20),
    categorie         varchar(50),
    prioritate        integer,
    data_last         timestamp
);

/* Article groups; codes are dotted ("1", "1.2"). */
create table articole_grupe (
    cod               varchar(20),
    denumire          varchar(50),
    cod_gestiune      varchar(20),
    denumire_gestiune varchar(50),
    buttoncolor       varchar(20),
    bordercolor       varchar(20),
    forecolor         varchar(20)
);

create table articole_setari (
    cod_articol varchar(20),
    imagine     blob sub_type binary
);

create table gestiuni_setari (
    cod_gestiune      varchar(20),
    denumire_gestiune varchar(50)
);

/* Notes offered for the articles of a group. */
create table grupe_specificatii (
    cod_grupa             varchar(20),
    denumire_specificatie varchar(50)
);

/* ---------------------------------------------------------------------------------------------
   Places. */
create table mese (
    cod                    integer,
    denumire               varchar(30),
    cod_locatie            integer,
    x                      integer,
    y                      integer,
    width                  integer,
    height                 integer,
    buttoncolor_masalibera varchar(20)     /* a MAUI colour string; null = PaleGreen */
);

create table locatii (
    cod  integer,
    nume varchar(50),
    tip  smallint                          /* 0 = serving area */
);

/* ---------------------------------------------------------------------------------------------
   Clients. */
create table clienti (
    cod        varchar(20),
    denumire   varchar(100),
    cod_fiscal varchar(20),
    analitic   varchar(20),
    adresa     varchar(200),
    delegat    varchar(50),
    discount   numeric(15,2)               /* percent */
);

/* ---------------------------------------------------------------------------------------------
   Orders. stare_comanda: D open, I paid, A cancelled. tip_doc: NA, or B once paid.
   The app only asks for printing: cprint_request (kitchen ticket), nprint_request (bill),
   bprint_request (fiscal receipt); the back office prints. */
create table comenzi (
    id               integer not null,
    nr_comanda       integer,             /* restarts each day */
    cod_masa         integer,
    cod_locatie      integer,
    denumire_locatie varchar(50),
    cod_ospatar      integer,
    data_comanda     timestamp,
    valoare          numeric(15,2),
    valoare_tva      numeric(15,2),
    total            numeric(15,2),
    stare_comanda    char(1),
    cod_client       varchar(20),
    denumire_client  varchar(100),
    cont_client      varchar(20),
    adresa           varchar(200),
    preluata         smallint,
    data_preluare    timestamp,
    cprint_request   smallint default 0,
    nprint_request   smallint default 0,
    bprint_request   smallint default 0,
    b_tiparit        smallint,
    tvai             smallint,
    id_rezervare     integer,
    nr_factura       varchar(20),
    tip_doc          char(2),
    constraint pk_comenzi primary key (id)
);

create table comenzi_detalii (
    id                integer not null,
    id_comanda        integer,
    tip_descarcare    varchar(10),
    nr_descarcare     varchar(20),
    cod_gestiune      varchar(20),
    denumire_gestiune varchar(50),
    cod_articol       varchar(20),
    denumire_articol  varchar(100),
    denumire_tip      varchar(50),
    um                varchar(10),
    cont_ven          varchar(20),
    cont_che          varchar(20),
    specificatii      varchar(500),
    categorie         varchar(50),
    tva               integer,
    cantitate         numeric(15,3),
    pret              numeric(15,4),
    pret_tva          numeric(15,4),
    valoare           numeric(15,2),
    valoare_tva       numeric(15,2),
    total             numeric(15,2),
    p_discount        numeric(15,2),
    id_leg            integer default -1, /* -1 = not linked; the INSERTs leave it out */
    id_meniu          integer,
    id_grup_meniu     smallint,
    nr_meniuri        smallint,
    comandat          smallint,
    servit            smallint,
    anulat            smallint,
    n_tiparit         smallint,
    cprint_request    smallint default 0,
    nprint_request    smallint default 0,
    preparat          smallint default 0 not null,
    data_adaugare     timestamp,
    data_comanda      timestamp,
    data_servire      timestamp,
    data_anulare      timestamp,
    data_inlucru      timestamp,
    data_preparat     timestamp,
    constraint pk_comenzi_detalii primary key (id)
);

/* Payments. mod_plata: NUMERAR, CARD, BONURI or CEC. */
create table comenzi_incasari (
    id          integer not null,
    id_comanda  integer,
    data        timestamp,
    cod_ospatar integer,
    cod_masa    integer,
    mod_plata   varchar(20),
    valoare     numeric(15,2),
    explicatie  varchar(200),
    incasat     numeric(15,2),
    id_nota     integer,
    ndp         varchar(20),
    constraint pk_comenzi_incasari primary key (id)
);

commit;

set term ^ ;

/* ---------------------------------------------------------------------------------------------
   GetNextValue(cod, tabela, conditie): max + 1 of column cod in table tabela (1 when empty),
   among the rows that match conditie when it is not empty. Executable: Global.GetNextID calls
   it with ExecuteScalar, which reads the output. */
create procedure GetNextValue (
    p_cod      varchar(63),
    p_tabela   varchar(63),
    p_conditie varchar(2000)
)
returns (
    next_value integer
)
as
declare variable stmt varchar(4000);
begin
    stmt = 'select coalesce(max(' || p_cod || '), 0) + 1 from ' || p_tabela;
    if (trim(coalesce(p_conditie, '')) <> '') then
        stmt = stmt || ' where ' || p_conditie;
    execute statement stmt into :next_value;
end^

/* ---------------------------------------------------------------------------------------------
   GetMeseLocatie(cod_locatie, cod_ospatar): one row per table of the serving area.
   has_acces is 1 when cod_ospatar is 0 or the waiter is linked to the table in mese_ospatari.
   For the table's open orders (stare_comanda = 'D'), newest first, id_comanda, nr_comanda,
   cod_ospatar, username_ospatar and nume_ospatar are comma lists, cut at 100 characters (the
   app drops the last entry of a list that long); a free table gives '-1' for the numbers and
   '-' for the names. data_comanda is the newest open order's time; each data_comanda_<stage> is
   the latest time a line of the open orders reached that stage (waiting = added but not sent,
   ferma = sent to the kitchen, preparata, servita), or null. */
create procedure GetMeseLocatie (
    p_cod_locatie integer,
    p_cod_ospatar integer
)
returns (
    cod                    integer,
    denumire               varchar(30),
    x                      integer,
    y                      integer,
    width                  integer,
    height                 integer,
    buttoncolor_masalibera varchar(20),
    has_acces              smallint,
    id_comanda             varchar(100),
    nr_comanda             varchar(100),
    cod_ospatar            varchar(100),
    username_ospatar       varchar(100),
    nume_ospatar           varchar(100),
    data_comanda           timestamp,
    data_comanda_asteptare timestamp,
    data_comanda_ferma     timestamp,
    data_comanda_preparata timestamp,
    data_comanda_servita   timestamp
)
as
declare variable l_id    varchar(4000);
declare variable l_nr    varchar(4000);
declare variable l_cod   varchar(4000);
declare variable l_user  varchar(4000);
declare variable l_nume  varchar(4000);
declare variable c_id    integer;
declare variable c_nr    integer;
declare variable c_cod   integer;
declare variable c_user  varchar(30);
declare variable c_nume  varchar(50);
declare variable c_data  timestamp;
begin
    for select m.cod, m.denumire, m.x, m.y, m.width, m.height, m.buttoncolor_masalibera
        from mese m
        where m.cod_locatie = :p_cod_locatie
        order by m.cod
        into :cod, :denumire, :x, :y, :width, :height, :buttoncolor_masalibera
    do
    begin
        has_acces = 0;
        if (coalesce(p_cod_ospatar, 0) = 0
            or exists (select 1 from mese_ospatari mo
                       where mo.cod_ospatar = :p_cod_ospatar and mo.cod_masa = :cod)) then
            has_acces = 1;

        l_id = ''; l_nr = ''; l_cod = ''; l_user = ''; l_nume = '';
        data_comanda = null;
        for select c.id, coalesce(c.nr_comanda, 0), coalesce(c.cod_ospatar, 0),
                   coalesce(nullif(trim(o.username), ''), '-'),
                   coalesce(nullif(trim(o.nume), ''), '-'),
                   c.data_comanda
            from comenzi c
            left join ospatari o on o.cod = c.cod_ospatar
            where c.cod_masa = :cod and c.stare_comanda = 'D'
            order by c.data_comanda desc nulls last, c.id desc
            into :c_id, :c_nr, :c_cod, :c_user, :c_nume, :c_data
        do
        begin
            if (l_id = '') then
            begin
                data_comanda = c_data;
                l_id = c_id; l_nr = c_nr; l_cod = c_cod; l_user = c_user; l_nume = c_nume;
            end
            else if (char_length(l_id) < 200) then
            begin
                l_id   = l_id   || ',' || c_id;
                l_nr   = l_nr   || ',' || c_nr;
                l_cod  = l_cod  || ',' || c_cod;
                l_user = l_user || ',' || c_user;
                l_nume = l_nume || ',' || c_nume;
            end
        end

        if (l_id = '') then
        begin
            id_comanda = '-1'; nr_comanda = '-1'; cod_ospatar = '-1';
            username_ospatar = '-'; nume_ospatar = '-';
        end
        else
        begin
            id_comanda       = substring(l_id   from 1 for 100);
            nr_comanda       = substring(l_nr   from 1 for 100);
            cod_ospatar      = substring(l_cod  from 1 for 100);
            username_ospatar = substring(l_user from 1 for 100);
            nume_ospatar     = substring(l_nume from 1 for 100);
        end

        data_comanda_asteptare = null; data_comanda_ferma = null;
        data_comanda_preparata = null; data_comanda_servita = null;
        select max(case when coalesce(cd.comandat, 0) = 0
                        then coalesce(cd.data_adaugare, c.data_comanda) end),
               max(case when cd.comandat = 1 then cd.data_comanda end),
               max(case when cd.preparat = 1 then cd.data_preparat end),
               max(case when cd.servit = 1 then cd.data_servire end)
        from comenzi_detalii cd
        join comenzi c on c.id = cd.id_comanda
        where c.cod_masa = :cod and c.stare_comanda = 'D' and coalesce(cd.anulat, 0) = 0
        into :data_comanda_asteptare, :data_comanda_ferma,
             :data_comanda_preparata, :data_comanda_servita;

        suspend;
    end
end^

/* ---------------------------------------------------------------------------------------------
   CitesteComenzi(cod_gestiune): what the kitchen still has to make: the lines of open orders
   that were sent to the kitchen and are neither cancelled nor prepared, for one stock location
   ('' = all), oldest first. data_comanda is the time the line was sent. */
create procedure CitesteComenzi (
    p_cod_gestiune varchar(20)
)
returns (
    id               integer,
    id_comanda       integer,
    nr_comanda       integer,
    cod_masa         integer,
    cod_ospatar      integer,
    data_comanda     timestamp,
    cod_articol      varchar(20),
    denumire_articol varchar(100),
    cantitate        numeric(15,3),
    um               varchar(10),
    preparat         smallint,
    data_inlucru     timestamp,
    specificatii     varchar(500)
)
as
begin
    for select cd.id, cd.id_comanda, c.nr_comanda, c.cod_masa, c.cod_ospatar,
               coalesce(cd.data_comanda, c.data_comanda),
               cd.cod_articol, cd.denumire_articol, cd.cantitate, cd.um, cd.preparat,
               cd.data_inlucru, cd.specificatii
        from comenzi_detalii cd
        join comenzi c on c.id = cd.id_comanda
        where c.stare_comanda = 'D'
          and cd.comandat = 1
          and coalesce(cd.anulat, 0) = 0
          and cd.preparat = 0
          and (trim(coalesce(:p_cod_gestiune, '')) = ''
               or trim(cd.cod_gestiune) = trim(:p_cod_gestiune))
        order by 6, cd.id_comanda, cd.id
        into :id, :id_comanda, :nr_comanda, :cod_masa, :cod_ospatar, :data_comanda,
             :cod_articol, :denumire_articol, :cantitate, :um, :preparat,
             :data_inlucru, :specificatii
    do
        suspend;
end^

/* ---------------------------------------------------------------------------------------------
   Citeste_SituatieComenzi: the lines (not cancelled) of the orders placed from data_i up to,
   not including, data_sf. Filters: cod_ospatar (-1 = all), cod_gestiune, cod_articol,
   cod_tip (article type), cod_grupa (the group and the groups under it), cod_client
   ('' = all for each), cod_masa and cod_locatie (-1 = all). cod_agent is taken and ignored:
   the orders record no agent. */
create procedure Citeste_SituatieComenzi (
    p_data_i       timestamp,
    p_data_sf      timestamp,
    p_cod_ospatar  integer,
    p_cod_gestiune varchar(20),
    p_cod_articol  varchar(20),
    p_cod_tip      varchar(10),
    p_cod_masa     integer,
    p_cod_locatie  integer,
    p_cod_grupa    varchar(20),
    p_cod_agent    varchar(20),
    p_cod_client   varchar(20)
)
returns (
    id_comanda        integer,
    data_comanda      timestamp,
    cod_masa          integer,
    cod_ospatar       integer,
    denumire_gestiune varchar(50),
    denumire_articol  varchar(100),
    cantitate         numeric(15,3),
    pret              numeric(15,4),
    valoare           numeric(15,2),
    valoare_tva       numeric(15,2),
    total             numeric(15,2)
)
as
begin
    for select c.id, c.data_comanda, c.cod_masa, c.cod_ospatar, cd.denumire_gestiune,
               cd.denumire_articol, cd.cantitate, cd.pret, cd.valoare, cd.valoare_tva, cd.total
        from comenzi c
        join comenzi_detalii cd on cd.id_comanda = c.id
        where c.data_comanda >= :p_data_i and c.data_comanda < :p_data_sf
          and coalesce(cd.anulat, 0) = 0
          and (coalesce(:p_cod_ospatar, -1) = -1 or c.cod_ospatar = :p_cod_ospatar)
          and (trim(coalesce(:p_cod_gestiune, '')) = '' or trim(cd.cod_gestiune) = trim(:p_cod_gestiune))
          and (trim(coalesce(:p_cod_articol, '')) = '' or trim(cd.cod_articol) = trim(:p_cod_articol))
          and (coalesce(:p_cod_masa, -1) = -1 or c.cod_masa = :p_cod_masa)
          and (coalesce(:p_cod_locatie, -1) = -1 or c.cod_locatie = :p_cod_locatie)
          and (trim(coalesce(:p_cod_client, '')) = '' or trim(c.cod_client) = trim(:p_cod_client))
          and (trim(coalesce(:p_cod_tip, '')) = ''
               or exists (select 1 from articole a
                          where a.cod = cd.cod_articol and trim(a.tip) = trim(:p_cod_tip)))
          and (trim(coalesce(:p_cod_grupa, '')) = ''
               or exists (select 1 from articole a
                          where a.cod = cd.cod_articol
                            and (trim(a.cod_grupa) = trim(:p_cod_grupa)
                                 or trim(a.cod_grupa) starting with trim(:p_cod_grupa) || '.')))
        order by c.data_comanda, c.id, cd.id
        into :id_comanda, :data_comanda, :cod_masa, :cod_ospatar, :denumire_gestiune,
             :denumire_articol, :cantitate, :pret, :valoare, :valoare_tva, :total
    do
        suspend;
end^

/* ---------------------------------------------------------------------------------------------
   Events. The order screen listens for refresh_bon_<order id> and bontiparit_<order id>, the
   kitchen monitor for refresh_monitorizare_comenzi. */
create trigger comenzi_detalii_refresh for comenzi_detalii
active after insert or update or delete position 0
as
begin
    if (deleting) then
    begin
        if (old.id_comanda is not null) then
            post_event 'refresh_bon_' || old.id_comanda;
    end
    else
    begin
        if (new.id_comanda is not null) then
            post_event 'refresh_bon_' || new.id_comanda;
        if (updating and old.id_comanda is not null
            and old.id_comanda is distinct from new.id_comanda) then
            post_event 'refresh_bon_' || old.id_comanda;
    end
    post_event 'refresh_monitorizare_comenzi';
end^

/* The fiscal printer's place: when the app sets bprint_request = 1, the receipt counts as
   printed. */
create trigger comenzi_bon_tiparit for comenzi
active before update position 0
as
begin
    if (new.bprint_request = 1) then
    begin
        new.b_tiparit = 1;
        new.bprint_request = 0;
        post_event 'bontiparit_' || new.id;
    end
end^

set term ; ^

commit;
