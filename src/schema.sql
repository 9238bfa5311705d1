CREATE TABLE IF NOT EXISTS extraHours (
    date TEXT NOT NULL,
    quantity TEXT NOT NULL,
    idTypeExtraHours TEXT NOT NULL,
    idEmployee TEXT NOT NULL,
    idTypeExtraHoursByCountry TEXT,
    processDate TEXT NOT NULL
);

-- status: 0 approved, 1 waiting for approval, 2 not approved
CREATE TABLE IF NOT EXISTS absences (
    idEmployee TEXT NOT NULL,
    startDate TEXT NOT NULL,
    endDate TEXT NOT NULL,
    status INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS schedules (
    idEmployee TEXT NOT NULL,
    date TEXT NOT NULL,
    isOpen INTEGER NOT NULL,
    isHourTicket INTEGER NOT NULL
);

-- idEmployee NULL: a holiday for everyone
CREATE TABLE IF NOT EXISTS holidays (
    date TEXT NOT NULL,
    idEmployee TEXT
);
