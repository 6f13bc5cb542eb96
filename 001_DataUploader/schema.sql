-- DataUploader: the ERP tables that GestData reads (PostgreSQL), with a few sample rows.
DROP TABLE IF EXISTS DB2_TESDOCUM;
DROP TABLE IF EXISTS DB2_CLIFO;

CREATE TABLE DB2_TESDOCUM (
    TIPOPROTOC varchar(2) NOT NULL,
    NUMERO     integer PRIMARY KEY,
    ESERPROTOC integer NOT NULL,
    NUMEPROTOC integer NOT NULL,
    DATAPROTOC date,
    ESERRIFERI integer,
    NUMERIFERI integer,
    TIPORIFERI varchar(2),
    DATARIFERI date,
    NUMEDOCRIF varchar(20),
    DATADOCRIF date,
    ESERCOLLEG integer,
    CLI_FOR    varchar(10),
    DESTINATAR varchar(10),
    RGSOC_DEST varchar(60),
    INDIR_DEST varchar(60),
    LOCAL_DEST varchar(40),
    CAP_DEST   varchar(5),
    ULT_AGG    timestamp
);

CREATE TABLE DB2_CLIFO (
    TIPO       char(1) NOT NULL,
    CODICE     varchar(10) NOT NULL,
    RAGIONESOC varchar(60),
    COFI       varchar(16),
    TEL        varchar(20),
    INDIR1     varchar(60),
    CAP        varchar(5),
    LOCALITA   varchar(40),
    PROVINCIA  varchar(2),
    PRIMARY KEY (TIPO, CODICE)
);

INSERT INTO DB2_CLIFO VALUES
 ('C', 'C001', 'Rossi Mario srl', 'RSSMRA70A01F205X', '02 1234567', 'Via Roma 1', '20100', 'Milano', 'MI'),
 ('C', 'C002', 'Bianchi spa', '01234567890', '011 7654321', 'Corso Francia 20', '10100', 'Torino', 'TO'),
 ('F', 'C001', 'Fornitore omonimo', '', '', '', '', '', '');

INSERT INTO DB2_TESDOCUM VALUES
 ('FT', 1001, 2024, 1, '2024-01-15', 0, 0, '', NULL, 'ORD 7', '2024-01-10', 0, 'C001', 'D1', 'Rossi Mario srl', 'Via Roma 1', 'Milano', '20100', '2024-01-15 10:00'),
 ('FT', 1002, 2024, 2, '2024-02-01', 0, 0, '', NULL, NULL, NULL, 0, 'C002', 'D2', 'Bianchi spa', 'Corso Francia 20', 'Torino', '10100', '2024-02-01 09:30'),
 ('DT', 1003, 2024, 1, '2024-02-03', 0, 0, '', NULL, NULL, NULL, 0, 'C001', 'D1', 'Rossi Mario srl', 'Via Roma 1', 'Milano', '20100', '2024-02-03 11:00'),
 ('FT', 1004, 2025, 1, '2025-01-08', 0, 0, '', NULL, NULL, NULL, 0, 'C009', '', '', '', '', '', '2025-01-08 08:00');
