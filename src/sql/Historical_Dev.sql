-- Raccoon's historical database (Historical_Dev): the bars that cEWrapperImpl.historicalData
-- stores through pEarsGetHistoricalData (a PostgreSQL function, called by stubs/SqlServer).
-- Loadable again and again: the table and its rows stay.

CREATE TABLE IF NOT EXISTS tHistoricalBars (
    sReqId      text NOT NULL,
    tBarUtc     timestamp NOT NULL,
    dOpen       double precision,
    dHigh       double precision,
    dLow        double precision,
    dClose      double precision,
    dVolume     double precision,
    iCount      integer,
    dWap        double precision,
    sHasGaps    text,
    sMessage    text,
    tArrivalUtc timestamp,
    PRIMARY KEY (sReqId, tBarUtc)
);

-- The request id is the instrument id. The values come as text, as the client's culture prints
-- them, so a decimal comma is read as a point.
CREATE OR REPLACE FUNCTION pEarsGetHistoricalData(
    ctCsUtc timestamp DEFAULT NULL, csMe text DEFAULT NULL, csReqId text DEFAULT NULL, csDate text DEFAULT NULL,
    csOpen text DEFAULT NULL, csHigh text DEFAULT NULL, csLow text DEFAULT NULL, csClose text DEFAULT NULL,
    csVolume text DEFAULT NULL, csCount text DEFAULT NULL, csWap text DEFAULT NULL, csHasGps text DEFAULT NULL,
    OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO tHistoricalBars VALUES (
        csReqId, to_timestamp(csDate, 'YYYYMMDD  HH24:MI:SS')::timestamp,
        replace(csOpen, ',', '.')::double precision, replace(csHigh, ',', '.')::double precision,
        replace(csLow, ',', '.')::double precision, replace(csClose, ',', '.')::double precision,
        replace(csVolume, ',', '.')::double precision, csCount::integer, replace(csWap, ',', '.')::double precision,
        csHasGps, csMe, ctCsUtc)
    ON CONFLICT (sReqId, tBarUtc) DO UPDATE SET dOpen = EXCLUDED.dOpen, dHigh = EXCLUDED.dHigh, dLow = EXCLUDED.dLow,
        dClose = EXCLUDED.dClose, dVolume = EXCLUDED.dVolume, iCount = EXCLUDED.iCount, dWap = EXCLUDED.dWap,
        sHasGaps = EXCLUDED.sHasGaps, sMessage = EXCLUDED.sMessage, tArrivalUtc = EXCLUDED.tArrivalUtc;
    sReturnValueToReturn := '0';
EXCEPTION WHEN data_exception THEN
    sReturnValueToReturn := 'Bar refused: ' || SQLERRM;
END $$;
