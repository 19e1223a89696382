CREATE TABLE version (version INTEGER, updateURI TEXT, requiresExe INTEGER);
INSERT INTO version VALUES (1000, 'http://localhost:8765/', 700);

CREATE TABLE categories (ID INTEGER PRIMARY KEY, name TEXT, orderBy INTEGER);
INSERT INTO categories VALUES (1, 'GT3', 1);
INSERT INTO categories VALUES (2, 'Formula', 2);

CREATE TABLE cars (ID INTEGER PRIMARY KEY, name TEXT, ddsName TEXT, category INTEGER, sinceBuild INTEGER, finalBuild INTEGER);
INSERT INTO cars VALUES (1, 'Audi R8 LMS Ultra', 'AUDI_R8_LMS_ULTRA', 1, 0, 0);
INSERT INTO cars VALUES (2, 'BMW Z4 GT3', 'BMW_Z4_GT3', 1, 0, 0);
INSERT INTO cars VALUES (3, 'Formula A', 'FORMULA_A', 2, 0, 0);
INSERT INTO cars VALUES (4, 'Audi R8 LMS', 'R8_LMS', 1, 0, 900);
INSERT INTO cars VALUES (5, 'McLaren P1', 'MCLAREN_P1', 1, 1000, 0);

CREATE TABLE renames (oldCarID INTEGER, newCarID INTEGER, build INTEGER);
INSERT INTO renames VALUES (4, 1, 900);

CREATE TABLE clothing (ID INTEGER PRIMARY KEY, name TEXT, ddsName TEXT);
INSERT INTO clothing VALUES (101, 'Race suit', 'SUIT_RACE');
INSERT INTO clothing VALUES (102, 'Helmet', 'HELMET_OPEN');
