-- CyraVo: what the library's table adapters query (PostgreSQL), with sample rows for the example.
DROP VIEW IF EXISTS v_logRecords, v_logUtente;
DROP TABLE IF EXISTS T_logRecords, T_logUtente, Vocabolario, Lingue;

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

-- dati di esempio
INSERT INTO Lingue VALUES ('EN'), ('IT');
INSERT INTO Vocabolario VALUES
 ('IT', 'Home', 'Pagina iniziale'), ('EN', 'Home', 'Home page'),
 ('IT', 'Anagrafiche', 'Anagrafiche'), ('EN', 'Anagrafiche', 'Master data'),
 ('IT', 'Utenti', 'Utenti'), ('EN', 'Utenti', 'Users'),
 ('IT', 'Report', 'Stampe'), ('EN', 'Report', 'Reports');
