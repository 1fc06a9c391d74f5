/* Stand-in for the back office's database: a small restaurant to run the app on.
   stubs/db/setup runs it with isql-fb after schema.sql.

   - 2 serving areas: Salon (tables 1-6) and Terasa (tables 7-10);
   - 3 users: an administrator, a waiter, and a kitchen user with the monitoring right;
   - 12 articles in 3 groups and 2 stock locations (Bucatarie, Bar), with notes per group;
   - 2 clients, one with a 10% discount;
   - the config row.
   No orders: every table starts free.

   Passwords are stored as the login compares them (Page_Autentificare):
   '#' + Global.EncryptStringAES(password, Global.EncryptedKey), i.e. AES-128-CBC with the key
   "YOUR_AES_KEY_16B" (UTF-8), a zero IV and PKCS7 padding over the UTF-8 text, in Base64. */

set sql dialect 3;

/* ---------------------------------------------------------------------------------------------
   Settings */
insert into config (allow_negative_stock, show_negative_stock, afiseaza_doar_ultima_gestiune,
                    mod_sortare_articole, leave_table_after_valid_order,
                    accept_payment_without_order, leave_table_after_fiscalreceipt, enable_sounds)
values ('1', '1', '0', 0, '0', '1', '0', '0');

/* ---------------------------------------------------------------------------------------------
   Serving areas and tables */
insert into locatii (cod, nume, tip) values (1, 'Salon', 0);
insert into locatii (cod, nume, tip) values (2, 'Terasa', 0);

insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (1,  'Masa 1',   1,  20,  20, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (2,  'Masa 2',   1, 160,  20, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (3,  'Masa 3',   1, 300,  20, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (4,  'Masa 4',   1,  20, 130, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (5,  'Masa 5',   1, 160, 130, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (6,  'Masa 6',   1, 300, 130, 120, 90, null);
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (7,  'Terasa 1', 2,  20,  20, 120, 90, '#90EE90');
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (8,  'Terasa 2', 2, 160,  20, 120, 90, '#90EE90');
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (9,  'Terasa 3', 2,  20, 130, 120, 90, '#90EE90');
insert into mese (cod, denumire, cod_locatie, x, y, width, height, buttoncolor_masalibera) values (10, 'Terasa 4', 2, 160, 130, 120, 90, '#90EE90');

/* ---------------------------------------------------------------------------------------------
   Users. Rights: the administrator has them all; the waiter has what serving a table takes
   (sell, cancel a line or an order, transfer, discount, bill, payment, fiscal receipt, the
   table's history) but not the manager's ones; the kitchen user only watches orders. */
insert into ospatari (cod, nume, username, parola, tip, cnp, buletin, politie,
    start_restaurant, end_restaurant, end_program, acces_mese, vinde_articol, anuleaza_articol,
    anuleaza_comanda, discount_adaos, bon_fiscal, bon_fiscal2, genereaza_factura, istoric_full,
    start_livrari, modifica_pret, cash_in, cash_out, raport_z, anuleaza_comanda_incasata,
    transfera_produse, transfera_comanda, print_comanda_ferma2, print_nota_plata,
    poate_incasa_comanda, poate_incasa_pe_protocol, acces_total_mese, istoric_masa,
    print_raport_incasari, depasire_plafon_bf, alte_modalitati_plata, checkin_alta_zi)
values (1, 'Administrator', 'admin',
    '#G+w8CfcgG6FwftucxXWpUA==',   /* password: 1234 */
    'Administrator', '1800101400011', 'RX 100001', 'SPCEP Sector 1',
    1, 1, 1, 1, 1, 1,
    1, 1, 1, 1, 1, 1,
    1, 1, 1, 1, 1, 1,
    1, 1, 1, 1,
    1, 1, 1, 1,
    1, 1, 1, 1);

insert into ospatari (cod, nume, username, parola, tip, cnp, buletin, politie,
    start_restaurant, end_restaurant, end_program, acces_mese, vinde_articol, anuleaza_articol,
    anuleaza_comanda, discount_adaos, bon_fiscal, bon_fiscal2, genereaza_factura, istoric_full,
    start_livrari, modifica_pret, cash_in, cash_out, raport_z, anuleaza_comanda_incasata,
    transfera_produse, transfera_comanda, print_comanda_ferma2, print_nota_plata,
    poate_incasa_comanda, poate_incasa_pe_protocol, acces_total_mese, istoric_masa,
    print_raport_incasari, depasire_plafon_bf, alte_modalitati_plata, checkin_alta_zi)
values (2, 'Ion Popescu', 'ion',
    '#J1luRi8Ay2Lw0LgaZ3p4EA==',   /* password: 1111 */
    'Ospatar', '1850202400022', 'RX 100002', 'SPCEP Sector 2',
    0, 0, 0, 0, 1, 1,             /* start_restaurant .. anuleaza_articol */
    1, 1, 1, 0, 1, 0,             /* anuleaza_comanda .. istoric_full */
    0, 0, 0, 0, 0, 0,             /* start_livrari .. anuleaza_comanda_incasata */
    1, 1, 1, 1,                   /* transfera_produse .. print_nota_plata */
    1, 0, 0, 1,                   /* poate_incasa_comanda .. istoric_masa */
    0, 0, 1, 0);                  /* print_raport_incasari .. checkin_alta_zi */

insert into ospatari (cod, nume, username, parola, tip, cnp, buletin, politie,
    start_restaurant, end_restaurant, end_program, acces_mese, vinde_articol, anuleaza_articol,
    anuleaza_comanda, discount_adaos, bon_fiscal, bon_fiscal2, genereaza_factura, istoric_full,
    start_livrari, modifica_pret, cash_in, cash_out, raport_z, anuleaza_comanda_incasata,
    transfera_produse, transfera_comanda, print_comanda_ferma2, print_nota_plata,
    poate_incasa_comanda, poate_incasa_pe_protocol, acces_total_mese, istoric_masa,
    print_raport_incasari, depasire_plafon_bf, alte_modalitati_plata, checkin_alta_zi)
values (3, 'Bucatarie', 'bucatar',
    '#bMOjCU1iGA53VqxF4YyIDw==',   /* password: 2222 */
    'Bucatar', '2900303400033', 'RX 100003', 'SPCEP Sector 3',
    0, 0, 0, 0, 0, 0,
    0, 0, 0, 0, 0, 0,
    0, 0, 0, 0, 0, 0,
    0, 0, 0, 0,
    0, 0, 0, 0,
    0, 0, 0, 0);

/* The kitchen monitor: the kitchen user may open it, the waiter may not (the administrator
   always may). */
insert into ospatari_drepturi (cod_ospatar, meniu, acces) values (3, 'toolStripMenuItem_MonitorizareComenzi', 1);
insert into ospatari_drepturi (cod_ospatar, meniu, acces) values (2, 'toolStripMenuItem_MonitorizareComenzi', 0);

/* The waiter serves every table; the administrator reaches them all through acces_total_mese. */
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 1);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 2);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 3);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 4);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 5);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 6);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 7);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 8);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 9);
insert into mese_ospatari (cod_ospatar, cod_masa) values (2, 10);

/* Nothing is blocked for anyone: ospatari_grupe and ospatari_gestiuni stay empty. */

/* ---------------------------------------------------------------------------------------------
   Stock locations, groups, notes */
insert into gestiuni_setari (cod_gestiune, denumire_gestiune) values ('1', 'Bucatarie');
insert into gestiuni_setari (cod_gestiune, denumire_gestiune) values ('2', 'Bar');

insert into articole_grupe (cod, denumire, cod_gestiune, denumire_gestiune, buttoncolor, bordercolor, forecolor)
values ('1', 'Ciorbe si supe', '1', 'Bucatarie', '#FFE4B5', '#DEB887', '#000000');
insert into articole_grupe (cod, denumire, cod_gestiune, denumire_gestiune, buttoncolor, bordercolor, forecolor)
values ('2', 'Feluri principale', '1', 'Bucatarie', '#FFDAB9', '#CD853F', '#000000');
insert into articole_grupe (cod, denumire, cod_gestiune, denumire_gestiune, buttoncolor, bordercolor, forecolor)
values ('3', 'Bauturi', '2', 'Bar', '#B0E0E6', '#5F9EA0', '#000000');

insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('1', 'Cu smantana');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('1', 'Fara smantana');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('1', 'Cu ardei iute');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('2', 'Bine facut');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('2', 'Fara garnitura');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('2', 'Sos separat');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('3', 'Cu gheata');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('3', 'Fara gheata');
insert into grupe_specificatii (cod_grupa, denumire_specificatie) values ('3', 'Cu lamaie');

/* ---------------------------------------------------------------------------------------------
   Articles: dishes are made in the kitchen (produs, not stocked); drinks are bought and
   stocked at the bar. pret is pret_tva without VAT (tva in percent). */
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('101', 'Ciorba de burta',          'por',  9, 16.5138, 18.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '1', '', 0, 1, 1, 0, '101', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('102', 'Ciorba de legume',         'por',  9, 12.8440, 14.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '1', '', 0, 1, 1, 0, '102', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('103', 'Supa de pui cu taitei',    'por',  9, 13.7615, 15.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '1', '', 0, 1, 1, 0, '103', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('104', 'Ciorba radauteana',        'por',  9, 17.4312, 19.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '1', '', 0, 1, 1, 0, '104', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('201', 'Sarmale cu mamaliga',      'por',  9, 29.3578, 32.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '2', '', 0, 1, 1, 0, '201', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('202', 'Snitel de pui cu cartofi', 'por',  9, 32.1101, 35.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '2', '', 0, 1, 1, 0, '202', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('203', 'Ceafa de porc la gratar',  'por',  9, 34.8624, 38.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '2', '', 0, 1, 1, 0, '203', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('204', 'Tochitura moldoveneasca',  'por',  9, 33.0275, 36.00, 'PF', 'Produse finite', '701', '711', '1', 'Bucatarie',   0.000, 0, '2', '', 0, 1, 1, 0, '204', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('301', 'Apa plata 0.5l',           'buc',  9,  7.3394,  8.00, 'M',  'Marfuri',        '707', '607', '2', 'Bar',       200.000, 0, '3', '5940000000301', 1, 0, 0, 0, '301', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('302', 'Cafea espresso',           'buc',  9,  8.2569,  9.00, 'M',  'Marfuri',        '707', '607', '2', 'Bar',       500.000, 0, '3', '5940000000302', 1, 0, 0, 0, '302', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('303', 'Limonada',                 'buc',  9, 13.7615, 15.00, 'M',  'Marfuri',        '707', '607', '2', 'Bar',       100.000, 0, '3', '5940000000303', 1, 0, 0, 0, '303', '', 0, '2025-01-06 08:00:00');
insert into articole (cod, denumire, um, tva, pret, pret_tva, tip, den_tip, cont_ven, cont_che, cod_gestiune, denumire_gestiune, stoc, stoc_tmp, cod_grupa, cod_bare, aprovizionabil, produs, nestocat, brut, cod_plu, categorie, prioritate, data_last)
values ('304', 'Bere 0.5l',                'buc', 19, 10.0840, 12.00, 'M',  'Marfuri',        '707', '607', '2', 'Bar',       150.000, 0, '3', '5940000000304', 1, 0, 0, 0, '304', '', 0, '2025-01-06 08:00:00');

/* No article images: articole_setari stays empty. */

/* ---------------------------------------------------------------------------------------------
   Clients */
insert into clienti (cod, denumire, cod_fiscal, analitic, adresa, delegat, discount)
values ('1', 'SC Alfa Impex SRL', 'RO12345678', '4111.1', 'Str. Florilor 1, Bucuresti', 'Andrei Ionescu', 10.00);
insert into clienti (cod, denumire, cod_fiscal, analitic, adresa, delegat, discount)
values ('2', 'SC Beta Trading SRL', 'RO23456789', '4111.2', 'Bd. Unirii 20, Cluj-Napoca', 'Maria Pop', 0.00);

commit;
