namespace CyraVo {
    /// <summary>
    /// hideLog is 0, so an unassigned field of this type defaults to hiding the log.
    /// </summary>
    public enum logControlMode {
        hideLog = 0,
        recordLog = 1,
        showLog = 2,
    }

    public enum loginMode {
        normale = 0,
        forceUser = 1, // bypassa password e forza utenza speciale
        standardUser = 2, // solo i campi login e password sono concessi (niente ID, badge, etc)
    }

    /// <summary>
    /// As a struct it is never null; a default instance has both ordinary and overtime hours at 0.
    /// </summary>
    public struct orarioSvolto {
        public double ordinarie;
        public double straordinarie;
    }

    public enum runModes {
        normal = 0,
        debug = 1,
        echoLemmi = 2
    }

    public enum siteNodeType {
        startContainer = 0,
        leaf = 1,
        endContainer = 2
    }
    public enum tipoAnagrafica {
        Obsalia = 0,
        Standard = 1
    }
    public enum tipoApprovazione {
        /// <summary>
        /// Approvazione in corso di lsitino
        /// </summary>
        completamento = 0,
        /// <summary>
        /// Approvazione in corso di Riunione
        /// </summary>
        revisione = 1,
        /// <summary>
        /// Approvazione semplice
        /// </summary>
        semplice = 2,
        /// <summary>
        /// Modificabile con elimina-reinserisci
        /// </summary>
        tutto = 3
    }
    /// <summary>
    /// Each member has an explicit number, so reordering or inserting members leaves existing
    /// values unchanged; new members need an unused number.
    /// </summary>
    public enum tipoFileImg {
        gif = 0,
        jpg = 1,
        png = 2
    }
    public enum tipoImg {
        annulla = 0,
        approva = 1,
        barcode = 2,
        barcodeArancio = 3,
        clona = 4,
        conferma = 5,
        elimina = 6,
        modifica = 7,
        notepad = 8,
        notepadPdf = 9,
        nuovo = 10,
        seleziona = 11,
        semaforoGiallo = 12,
        semaforoRosso = 13,
        semaforoVerde = 14,
        stampa = 15
    }
    /// <summary>
    /// Values follow alphabetical order, not severity, so comparing two levels numerically does not
    /// rank them; WARNING is 8 and ERROR is 2.
    /// </summary>
    public enum tipoLog {
        DEBUG = 0,
        DUMP_DIAGN = 1,
        ERROR = 2,
        EXCEPTION = 3,
        FATAL = 4,
        INFO = 5,
        LEMMA = 6,
        STARTUP = 7,
        WARNING = 8,
    }
    public enum tipoVistaMod {
        selezione = 0,
        editing = 1,
        inserting = 2
    }
    public enum ucEvType {
        Delete = 0,
        Edit = 1,
        New = 2,
        Reset = 3,
        ReqUpdateParent = 4,
        Selected = 5
    }
    public enum ucMode {
        readOnly = 0,
        editEnabled = 1
    }
}
