-- The Jura database (sostat_ju) has the tables of the standard one plus these; their presence makes it a Jura database.
create table antragsteller_bedarf_ju (like antragsteller_bedarf including all, foreign key (sh_dossier_id, version) references sh_dossier on delete cascade);
create table ue_person_bedarf_ju (like ue_person_bedarf including all, foreign key (sh_dossier_id, version, ue_person_id) references ue_person on delete cascade);
create table sh_dossier_zusatzfeld_ju (like sh_dossier_zusatzfeld including all, foreign key (sh_dossier_id, version) references sh_dossier on delete cascade);
