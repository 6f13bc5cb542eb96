-- CyraVo: what the library's table adapters query (PostgreSQL), with sample rows for the example.
DROP VIEW IF EXISTS v_logRecords, v_logUtente;
DROP TABLE IF EXISTS T_logRecords, T_logUtente, Vocabolario, Lingue;
DROP TABLE IF EXISTS AnagDevices, DIRITTI, Permessi2Funzione, Permessi, FUNZIONE, Utenti;

-- lingue e vocabolario (DataWrap)
CREATE TABLE Lingue (
    Lingua varchar(5) PRIMARY KEY
);

CREATE TABLE Vocabolario (
    Lingua     varchar(5) NOT NULL REFERENCES Lingue,
    Lemma      varchar(100) NOT NULL,
    Traduzione varchar(500),
    PRIMARY KEY (Lingua, Lemma)
);

-- log eventi e note (log2note)
CREATE TABLE T_logUtente (
    idxNota serial PRIMARY KEY,
    dataOra timestamp NOT NULL DEFAULT now(),
    utente  varchar(100),
    nota    text,
    valore  text,
    filtro  varchar(100)
);

CREATE TABLE T_logRecords (
    idxRecord serial PRIMARY KEY,
    dataOra   timestamp NOT NULL DEFAULT now(),
    utente    varchar(100),
    pagina    varchar(200),
    valOrig   text,
    valNew    text,
    evento    varchar(100),
    filtro    varchar(100),
    idxNota   integer REFERENCES T_logUtente,
    cestinato boolean NOT NULL DEFAULT false
);

-- eventi non cestinati, con il testo della nota
CREATE VIEW v_logRecords AS
    SELECT r.idxRecord, r.dataOra, r.utente, r.pagina, r.valOrig, r.valNew, r.evento, r.filtro, r.idxNota, n.nota
    FROM T_logRecords r LEFT JOIN T_logUtente n ON n.idxNota = r.idxNota
    WHERE NOT r.cestinato;

CREATE VIEW v_logUtente AS
    SELECT idxNota, dataOra, utente, nota, valore, filtro FROM T_logUtente;

CREATE OR REPLACE FUNCTION sp_insRecFull(p_utente text, p_pagina text, p_valOrig text, p_valNew text, p_evento text, p_filtro text) RETURNS void AS $$
    INSERT INTO T_logRecords (utente, pagina, valOrig, valNew, evento, filtro) VALUES (p_utente, p_pagina, p_valOrig, p_valNew, p_evento, p_filtro);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sp_insLogUtFull(p_utente text, p_nota text, p_valore text, p_filtro text) RETURNS integer AS $$
    INSERT INTO T_logUtente (utente, nota, valore, filtro) VALUES (p_utente, p_nota, p_valore, p_filtro) RETURNING idxNota;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sp_setRec2nota(p_idxRecord integer, p_idxNota integer) RETURNS void AS $$
    UPDATE T_logRecords SET idxNota = p_idxNota WHERE idxRecord = p_idxRecord;
$$ LANGUAGE sql;

-- lega la nota all'evento più recente del filtro
CREATE OR REPLACE FUNCTION sp_setLastRec2nota(p_filtro text, p_idxNota integer) RETURNS void AS $$
    UPDATE T_logRecords SET idxNota = p_idxNota WHERE idxRecord =
        (SELECT idxRecord FROM T_logRecords WHERE filtro = p_filtro ORDER BY dataOra DESC, idxRecord DESC LIMIT 1);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sp_cestinaLogRecUt(p_utente text) RETURNS void AS $$
    UPDATE T_logRecords SET cestinato = true WHERE utente = p_utente;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sp_cestinaLogRecFiltro(p_filtro text) RETURNS void AS $$
    UPDATE T_logRecords SET cestinato = true WHERE filtro = p_filtro;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION sp_deleteLogUser(p_utente text) RETURNS void AS $$
    DELETE FROM T_logRecords WHERE utente = p_utente;
$$ LANGUAGE sql;

-- cancella gli eventi fino alla data indicata (compresa)
CREATE OR REPLACE FUNCTION sp_deleteLogMaxData(p_dataOra timestamp) RETURNS void AS $$
    DELETE FROM T_logRecords WHERE dataOra <= p_dataOra;
$$ LANGUAGE sql;

-- modulo Devices-Auth (devicesAuthProxy)
-- AuthKey è cifrata come la dà devicesAuthProxy.encodeKey (SteamCrypto con il CodModulo);
-- numAuth: autenticazioni rimaste; CodGruppo: lingua#gruppo; newAuthKey: la chiave richiesta
-- da reqAuthKeyReset, in attesa di approvazione
CREATE TABLE Utenti (
    email        varchar(100) PRIMARY KEY,
    AuthKey      varchar(200),
    numAuth      integer NOT NULL DEFAULT 0,
    CodGruppo    varchar(50),
    cognome      varchar(100),
    nome         varchar(100),
    newAuthKey   varchar(200),
    reqResetDate timestamp
);

-- Description: lo user agent del dispositivo
CREATE TABLE AnagDevices (
    IdxDevice    serial PRIMARY KEY,
    DeviceSecret varchar(500) NOT NULL UNIQUE,
    USER_NAME    varchar(100) NOT NULL REFERENCES Utenti (email) ON DELETE CASCADE,
    DeviceName   varchar(200),
    Description  varchar(500),
    dataIns      timestamp,
    lastAccess   timestamp,
    lastIPv4     varchar(50)
);

CREATE TABLE FUNZIONE (
    COD_FUNZIONE varchar(50) PRIMARY KEY,
    DESCRIZIONE  varchar(200)
);

CREATE TABLE DIRITTI (
    USER_NAME    varchar(100) NOT NULL REFERENCES Utenti (email) ON DELETE CASCADE,
    MODULO       varchar(50) NOT NULL,
    COD_FUNZIONE varchar(50) NOT NULL REFERENCES FUNZIONE,
    PRIMARY KEY (USER_NAME, MODULO, COD_FUNZIONE)
);

-- NUMERO 0 è la testata del GRUPPO, gli altri le sue voci in ordine
CREATE TABLE Permessi (
    COD_PERMESSO varchar(50) PRIMARY KEY,
    NOME         varchar(100),
    DESCRIZIONE  varchar(200),
    URL          varchar(200),
    GRUPPO       varchar(50),
    NUMERO       integer NOT NULL DEFAULT 0
);

-- READWRITE 'S': permesso anche in scrittura
CREATE TABLE Permessi2Funzione (
    COD_FUNZIONE varchar(50) NOT NULL REFERENCES FUNZIONE,
    COD_PERMESSO varchar(50) NOT NULL REFERENCES Permessi,
    READWRITE    char(1) NOT NULL DEFAULT 'N',
    PRIMARY KEY (COD_FUNZIONE, COD_PERMESSO)
);

-- dati di esempio
INSERT INTO FUNZIONE VALUES ('ANAG', 'Anagrafiche'), ('REPORT', 'Report'), ('ADMIN', 'Amministrazione');
INSERT INTO Permessi VALUES
 ('P_ANAG', 'Anagrafiche', 'Anagrafiche', 'Anagrafiche.aspx', 'A', 0),
 ('P_UTENTI', 'Utenti', 'Utenti', 'Utenti.aspx', 'A', 2),
 ('P_CLIENTI', 'Clienti', 'Clienti', 'Clienti.aspx', 'A', 1),
 ('P_REP', 'Report', 'Report', 'Report.aspx', 'B', 0),
 ('P_STAMPE', 'Stampe', 'Stampe', 'Stampe.aspx', 'B', 1),
 ('P_ADMIN', 'Amministrazione', 'Amministrazione', 'Admin.aspx', 'C', 0);
INSERT INTO Permessi2Funzione VALUES
 ('ANAG', 'P_ANAG', 'N'), ('ANAG', 'P_CLIENTI', 'S'), ('ANAG', 'P_UTENTI', 'N'),
 ('REPORT', 'P_REP', 'N'), ('REPORT', 'P_STAMPE', 'N'),
 ('ADMIN', 'P_ADMIN', 'S');
-- AuthKey in chiaro: DEMO-KEY-0001 (CodModulo CYRAVO_DEMO)
INSERT INTO Utenti (email, AuthKey, numAuth, CodGruppo, cognome, nome) VALUES
 ('mario.rossi@example.com', 'yxHcIBpgwM8od1zTdPFIlA==', 10, 'IT#UTENTI', 'Rossi', 'Mario');
INSERT INTO DIRITTI VALUES
 ('mario.rossi@example.com', 'CYRAVO_DEMO', 'ANAG'),
 ('mario.rossi@example.com', 'CYRAVO_DEMO', 'REPORT'),
 ('mario.rossi@example.com', 'ALTRO_MODULO', 'ADMIN');
INSERT INTO Lingue VALUES ('EN'), ('IT');
INSERT INTO Vocabolario VALUES
 ('IT', 'Home', 'Pagina iniziale'), ('EN', 'Home', 'Home page'),
 ('IT', 'Anagrafiche', 'Anagrafiche'), ('EN', 'Anagrafiche', 'Master data'),
 ('IT', 'Utenti', 'Utenti'), ('EN', 'Utenti', 'Users'),
 ('IT', 'Report', 'Stampe'), ('EN', 'Report', 'Reports');
