-- Raccoon's main database (RaccoonDev): its tables and the stored procedures that cMouthSqlRaccoon
-- and cEWrapperImpl call, each a PostgreSQL function of the procedure's name (stubs/SqlServer calls
-- them by name). Every procedure sets sReturnValueToReturn to '0' on success, else to a reason.
-- Loadable again and again: tables and rows already there stay.

CREATE TABLE IF NOT EXISTS tProgrammes (
    sProgrammeName                   text NOT NULL,
    sProgrammeArgumentAlpha          text NOT NULL,
    sProgrammeEnabledYesOrNo         text NOT NULL DEFAULT 'yes',
    sOrdersPlaceYesOrNo              text NOT NULL DEFAULT 'yes',
    iHoldTimeBeforeGettingPricesSeconds integer NOT NULL DEFAULT 0,
    iHoldTimeBeforeClosingOrdersSeconds integer NOT NULL DEFAULT 600,
    iHoldTimeBeforeClosingTradesSeconds integer NOT NULL DEFAULT 60,
    iPriceFieldId                    integer NOT NULL DEFAULT 1,
    sOrdersAction                    text NOT NULL DEFAULT 'generate',
    dLotValueDollarsTarget           double precision NOT NULL DEFAULT 1000,
    iOrderPriceChangeIntervalSeconds integer NOT NULL DEFAULT 30,
    PRIMARY KEY (sProgrammeName, sProgrammeArgumentAlpha)
);

CREATE TABLE IF NOT EXISTS tInstruments (
    iInstrumentId                   integer PRIMARY KEY,
    sSymbolName                     text NOT NULL,
    sSecTypeName                    text NOT NULL DEFAULT 'STK',
    sExchangeName                   text NOT NULL DEFAULT 'SMART',
    sCurrencyBaseName               text NOT NULL DEFAULT 'USD',
    dOrderPriceOpenOffsetFraction   double precision NOT NULL DEFAULT 1,
    dOrderPriceCloseOffsetFraction  double precision NOT NULL DEFAULT 1,
    sTradableYesOrNo                text NOT NULL DEFAULT 'yes',
    dPrice                          double precision,
    dPriceBid                       double precision,
    dPriceAsk                       double precision
);

CREATE TABLE IF NOT EXISTS tProgrammeInstruments (
    sProgrammeName          text NOT NULL,
    sProgrammeArgumentAlpha text NOT NULL,
    iSequenceNumber         integer NOT NULL,
    iInstrumentId           integer NOT NULL REFERENCES tInstruments,
    PRIMARY KEY (sProgrammeName, sProgrammeArgumentAlpha, iSequenceNumber),
    FOREIGN KEY (sProgrammeName, sProgrammeArgumentAlpha) REFERENCES tProgrammes
);

CREATE TABLE IF NOT EXISTS tEpisodes (
    iEpisodeId              serial PRIMARY KEY,
    sProgrammeName          text NOT NULL,
    sProgrammeArgumentAlpha text NOT NULL,
    iPriceFieldId           integer,
    tStartUtc               timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    tEndUtc                 timestamp,
    sEpisodeRunStatus       text NOT NULL DEFAULT 'running'
);

CREATE TABLE IF NOT EXISTS tPriceArrivals (
    iPriceArrivalId serial PRIMARY KEY,
    tArrivalUtc     timestamp NOT NULL,
    sMessage        text,
    iInstrumentId   integer NOT NULL,
    iFieldId        integer NOT NULL,
    dPrice          double precision,
    iCanAutoExecute integer
);

-- One row: while enabled, price arrivals are stored and each operation leaves one pass for the
-- next price read.
CREATE TABLE IF NOT EXISTS tTurnstile (
    iTurnstileId integer PRIMARY KEY CHECK (iTurnstileId = 1),
    bEnabled     boolean NOT NULL DEFAULT false,
    iPasses      integer NOT NULL DEFAULT 0
);
INSERT INTO tTurnstile (iTurnstileId) VALUES (1) ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS tOrdersArchive (
    iOrderId        integer PRIMARY KEY,
    iEpisodeId      integer,
    iInstrumentId   integer,
    sSymbolName     text,
    sSecTypeName    text,
    sExchangeName   text,
    sOrdersAction   text,
    sOrderType      text,
    dQuantity       double precision,
    dLimitPrice     double precision,
    sTradingPhase   text,
    sStatus         text,
    dFilled         double precision NOT NULL DEFAULT 0,
    dRemaining      double precision,
    dAvgFillPrice   double precision,
    dLastFillPrice  double precision,
    iPermId         integer,
    iParentId       integer,
    iClientId       integer,
    tUpdatedUtc     timestamp
);

CREATE TABLE IF NOT EXISTS tExecutions (
    sExecId         text PRIMARY KEY,
    iOrderId        integer,
    sSymbolName     text,
    sSecTypeName    text,
    sCurrencyName   text,
    sReqId          text,
    dShares         double precision,
    dCommission     double precision,
    sRealizedPNL    text,
    tArrivalUtc     timestamp
);

-- The plainest working data: KR (instrument 54, the historical download's) and a programme.
INSERT INTO tInstruments (iInstrumentId, sSymbolName, dOrderPriceOpenOffsetFraction, dOrderPriceCloseOffsetFraction)
VALUES (54, 'KR', 1.005, 0.995), (55, 'IBM', 0.99, 0.995) ON CONFLICT DO NOTHING;
INSERT INTO tProgrammes (sProgrammeName, sProgrammeArgumentAlpha) VALUES ('Shares', 'Alpha') ON CONFLICT DO NOTHING;
INSERT INTO tProgrammeInstruments VALUES ('Shares', 'Alpha', 1, 54), ('Shares', 'Alpha', 2, 55) ON CONFLICT DO NOTHING;

-- A number from text, or NULL when it is not one.
CREATE OR REPLACE FUNCTION fNumber(sText text) RETURNS double precision LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    RETURN sText::double precision;
EXCEPTION WHEN others THEN
    RETURN NULL;
END $$;

-- The net filled position (BUY fills less SELL fills) of an instrument in an episode.
CREATE OR REPLACE FUNCTION fNetPosition(iEpisode integer, iInstrument integer) RETURNS double precision LANGUAGE sql AS $$
    SELECT coalesce(sum(CASE WHEN sOrdersAction = 'BUY' THEN dFilled ELSE -dFilled END), 0)
    FROM tOrdersArchive WHERE iEpisodeId = iEpisode AND iInstrumentId = iInstrument
$$;

CREATE OR REPLACE FUNCTION pSharesEpisodeDatabaseStart(
    sProgrammeName text DEFAULT NULL, sProgrammeArgumentAlpha text DEFAULT NULL, sProgrammeSection text DEFAULT NULL,
    OUT sReturnValueToReturn text, OUT sHoldTimeBeforeGettingPricesSeconds text, OUT sHoldTimeBeforeClosingOrdersSeconds text,
    OUT sHoldTimeBeforeClosingTradesSeconds text, OUT sOrdersPlaceYesOrNo text, OUT sProgrammeEnabledYesOrNo text,
    OUT sEpisodeId text, OUT sPriceFieldId text, OUT sOrdersAction text, OUT sSequenceNumberMax text,
    OUT sLotValueDollarsTarget text, OUT sOrderPriceChangeIntervalSeconds text)
LANGUAGE plpgsql AS $$
DECLARE
    p tProgrammes;
BEGIN
    SELECT * INTO p FROM tProgrammes t
    WHERE t.sProgrammeName = pSharesEpisodeDatabaseStart.sProgrammeName
      AND t.sProgrammeArgumentAlpha = pSharesEpisodeDatabaseStart.sProgrammeArgumentAlpha;
    IF NOT FOUND THEN
        sProgrammeEnabledYesOrNo := 'no';
        sReturnValueToReturn := 'Programme unknown';
        RETURN;
    END IF;

    sHoldTimeBeforeGettingPricesSeconds := p.iHoldTimeBeforeGettingPricesSeconds;
    sHoldTimeBeforeClosingOrdersSeconds := p.iHoldTimeBeforeClosingOrdersSeconds;
    sHoldTimeBeforeClosingTradesSeconds := p.iHoldTimeBeforeClosingTradesSeconds;
    sOrdersPlaceYesOrNo := p.sOrdersPlaceYesOrNo;
    sProgrammeEnabledYesOrNo := p.sProgrammeEnabledYesOrNo;
    sPriceFieldId := p.iPriceFieldId;
    sOrdersAction := p.sOrdersAction;
    sLotValueDollarsTarget := p.dLotValueDollarsTarget;
    sOrderPriceChangeIntervalSeconds := p.iOrderPriceChangeIntervalSeconds;
    SELECT count(*) INTO sSequenceNumberMax FROM tProgrammeInstruments i
    WHERE i.sProgrammeName = p.sProgrammeName AND i.sProgrammeArgumentAlpha = p.sProgrammeArgumentAlpha;

    IF EXISTS (SELECT FROM tEpisodes e WHERE e.sProgrammeName = p.sProgrammeName
               AND e.sProgrammeArgumentAlpha = p.sProgrammeArgumentAlpha AND e.tEndUtc IS NULL) THEN
        sEpisodeId := 'running';
    ELSIF extract(isodow FROM now() AT TIME ZONE 'utc') IN (6, 7) THEN
        sEpisodeId := 'weekend';
    ELSIF p.sProgrammeEnabledYesOrNo = 'yes' THEN
        INSERT INTO tEpisodes (sProgrammeName, sProgrammeArgumentAlpha, iPriceFieldId)
        VALUES (p.sProgrammeName, p.sProgrammeArgumentAlpha, p.iPriceFieldId) RETURNING iEpisodeId INTO sEpisodeId;
    END IF;
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pSharesEpisodeDatabaseEnd(
    sEpisodeId text DEFAULT NULL, sEpisodeRunStatus text DEFAULT NULL, OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE tEpisodes SET tEndUtc = now() AT TIME ZONE 'utc', sEpisodeRunStatus = pSharesEpisodeDatabaseEnd.sEpisodeRunStatus
    WHERE iEpisodeId::text = pSharesEpisodeDatabaseEnd.sEpisodeId;
    sReturnValueToReturn := CASE WHEN FOUND THEN '0' ELSE 'Episode unknown' END;
END $$;

CREATE OR REPLACE FUNCTION pSharesInstrumentDetailsGet(
    sProgrammeName text DEFAULT NULL, sProgrammeArgumentAlpha text DEFAULT NULL, sProgrammeSection text DEFAULT NULL,
    sSequenceNumberNow text DEFAULT NULL, sOrderId text DEFAULT NULL,
    OUT sReturnValueToReturn text, OUT sInstrumentId text, OUT sSymbolName text, OUT sSecTypeName text,
    OUT sExchangeName text, OUT sCurrencyBaseName text, OUT sOrderPriceOpenOffsetFraction text,
    OUT sOrderPriceCloseOffsetFraction text, OUT sTradableYesOrNo text, OUT sInstrumentPrice text)
LANGUAGE plpgsql AS $$
DECLARE
    n tInstruments;
BEGIN
    IF sSequenceNumberNow = '-1' THEN
        SELECT i.* INTO n FROM tInstruments i JOIN tOrdersArchive o USING (iInstrumentId)
        WHERE o.iOrderId::text = pSharesInstrumentDetailsGet.sOrderId;
    ELSE
        SELECT i.* INTO n FROM tInstruments i JOIN tProgrammeInstruments p USING (iInstrumentId)
        WHERE p.sProgrammeName = pSharesInstrumentDetailsGet.sProgrammeName
          AND p.sProgrammeArgumentAlpha = pSharesInstrumentDetailsGet.sProgrammeArgumentAlpha
          AND p.iSequenceNumber::text = sSequenceNumberNow;
    END IF;
    IF n.iInstrumentId IS NULL THEN
        sReturnValueToReturn := 'No instrument for this sequence number or order';
        RETURN;
    END IF;
    sInstrumentId := n.iInstrumentId;
    sSymbolName := n.sSymbolName;
    sSecTypeName := n.sSecTypeName;
    sExchangeName := n.sExchangeName;
    sCurrencyBaseName := n.sCurrencyBaseName;
    sOrderPriceOpenOffsetFraction := n.dOrderPriceOpenOffsetFraction;
    sOrderPriceCloseOffsetFraction := n.dOrderPriceCloseOffsetFraction;
    sTradableYesOrNo := n.sTradableYesOrNo;
    sInstrumentPrice := n.dPrice;
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pEarsPriceArrivalsTurnstile(sTurnstileAction text DEFAULT NULL, OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
BEGIN
    sReturnValueToReturn := '0';
    IF sTurnstileAction = 'TurnstileEnable' THEN
        UPDATE tTurnstile SET bEnabled = true, iPasses = 0;
    ELSIF sTurnstileAction = 'TurnstileDisable' THEN
        UPDATE tTurnstile SET bEnabled = false, iPasses = 0;
    ELSIF sTurnstileAction = 'TurnstileOperate' THEN
        UPDATE tTurnstile SET iPasses = 1 WHERE bEnabled;
        IF NOT FOUND THEN sReturnValueToReturn := 'Turnstile closed'; END IF;
    ELSE
        sReturnValueToReturn := 'Turnstile action unknown: ' || coalesce(sTurnstileAction, '');
    END IF;
END $$;

CREATE OR REPLACE FUNCTION pEarsPriceArrivalsUpdate(
    ctCsUtc timestamp DEFAULT NULL, csMe text DEFAULT NULL, ciTi integer DEFAULT NULL, ciFi integer DEFAULT NULL,
    cfPr double precision DEFAULT NULL, ciCa integer DEFAULT NULL, OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
BEGIN
    IF NOT (SELECT bEnabled FROM tTurnstile) THEN
        sReturnValueToReturn := 'Turnstile closed: price not stored';
        RETURN;
    END IF;
    INSERT INTO tPriceArrivals (tArrivalUtc, sMessage, iInstrumentId, iFieldId, dPrice, iCanAutoExecute)
    VALUES (ctCsUtc, csMe, ciTi, ciFi, cfPr, ciCa);
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pMouthPriceArrivalsGet(
    sPriceFieldId text DEFAULT NULL, sSharesInstrumentId text DEFAULT NULL,
    OUT sReturnValueToReturn text, OUT sPriceValueToReturn text, OUT sPriceBidValueToReturn text,
    OUT sPriceAskValueToReturn text, OUT sPriceAgeToReturn text)
LANGUAGE plpgsql AS $$
DECLARE
    tGiveUp timestamptz := clock_timestamp() + interval '5 seconds';
    bPass boolean;
    b tPriceArrivals;
    a tPriceArrivals;
BEGIN
    LOOP
        UPDATE tTurnstile SET iPasses = iPasses - 1 WHERE iPasses > 0 RETURNING true INTO bPass;
        EXIT WHEN bPass OR clock_timestamp() > tGiveUp;
        PERFORM pg_sleep(0.1);
    END LOOP;
    IF bPass IS NULL THEN
        sReturnValueToReturn := 'No turnstile pass within 5 seconds';
        RETURN;
    END IF;
    SELECT * INTO b FROM tPriceArrivals WHERE iInstrumentId::text = sSharesInstrumentId AND iFieldId = 1 ORDER BY iPriceArrivalId DESC LIMIT 1;
    SELECT * INTO a FROM tPriceArrivals WHERE iInstrumentId::text = sSharesInstrumentId AND iFieldId = 2 ORDER BY iPriceArrivalId DESC LIMIT 1;
    IF b.dPrice IS NULL OR a.dPrice IS NULL THEN
        sReturnValueToReturn := 'No bid and ask have arrived for instrument ' || coalesce(sSharesInstrumentId, '');
        RETURN;
    END IF;
    sPriceBidValueToReturn := b.dPrice;
    sPriceAskValueToReturn := a.dPrice;
    sPriceValueToReturn := (b.dPrice + a.dPrice) / 2;
    sPriceAgeToReturn := round(extract(epoch FROM (clock_timestamp() AT TIME ZONE 'utc') - least(b.tArrivalUtc, a.tArrivalUtc)));
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pSharesInstrumentPriceUpdate(
    sInstrumentId text DEFAULT NULL, sPriceFieldId text DEFAULT NULL, sPriceValue text DEFAULT NULL,
    sPriceBidValue text DEFAULT NULL, sPriceAskValue text DEFAULT NULL, sRejectPriceFractionGreaterThan text DEFAULT NULL,
    OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
DECLARE
    dPriceNew double precision := fNumber(sPriceValue);
    dFraction double precision := fNumber(sRejectPriceFractionGreaterThan);
    dPriceOld double precision;
BEGIN
    IF dPriceNew IS NULL OR fNumber(sPriceBidValue) IS NULL OR fNumber(sPriceAskValue) IS NULL OR dFraction IS NULL THEN
        sReturnValueToReturn := 'Price refused: not a number';
        RETURN;
    END IF;
    SELECT dPrice INTO dPriceOld FROM tInstruments WHERE iInstrumentId::text = sInstrumentId;
    IF NOT FOUND THEN
        sReturnValueToReturn := 'Instrument unknown';
        RETURN;
    END IF;
    IF dFraction > 0 AND dPriceOld > 0 AND abs(dPriceNew - dPriceOld) / dPriceOld > dFraction THEN
        sReturnValueToReturn := 'Price refused: it moves by more than ' || sRejectPriceFractionGreaterThan || ' of ' || dPriceOld;
        RETURN;
    END IF;
    UPDATE tInstruments SET dPrice = dPriceNew, dPriceBid = fNumber(sPriceBidValue), dPriceAsk = fNumber(sPriceAskValue)
    WHERE iInstrumentId::text = sInstrumentId;
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pSharesOrderPlaceDatabase(
    sProgrammeName text DEFAULT NULL, sProgrammeArgumentAlpha text DEFAULT NULL, sProgrammeSection text DEFAULT NULL,
    sSequenceNumberNow text DEFAULT NULL, sSequenceNumberMax text DEFAULT NULL, sInstrumentId text DEFAULT NULL,
    sSymbolName text DEFAULT NULL, sSecTypeName text DEFAULT NULL, sExchangeName text DEFAULT NULL,
    sCurrencyBaseName text DEFAULT NULL, sOrderPriceOffsetFraction text DEFAULT NULL, sOrderType text DEFAULT NULL,
    sOrdersActionInput text DEFAULT NULL, sPriceFieldId text DEFAULT NULL, sInstrumentPrice text DEFAULT NULL,
    sLotValueDollarsTarget text DEFAULT NULL, sEpisodeId text DEFAULT NULL, sPositionSize text DEFAULT NULL,
    sTradingPhase text DEFAULT NULL, sOrderId text DEFAULT NULL,
    OUT sReturnValueToReturn text, OUT sNextValidOrderIdentifier text, OUT sOrdersActionOutput text,
    OUT sOrderQuantity text, OUT sOrderLimitPrice text, OUT sPermissionToPlaceOrder text)
LANGUAGE plpgsql AS $$
DECLARE
    dPrice double precision := fNumber(sInstrumentPrice);
    dFraction double precision := fNumber(sOrderPriceOffsetFraction);
    iOrder integer;
    dQuantity double precision;
    dLimit double precision;
BEGIN
    sPermissionToPlaceOrder := 'no';
    sOrdersActionOutput := CASE WHEN sOrdersActionInput = 'generate' THEN 'BUY' ELSE sOrdersActionInput END;
    IF dPrice IS NULL OR dFraction IS NULL THEN
        sReturnValueToReturn := 'Order refused: the instrument price or the price offset fraction is not a number';
        RETURN;
    END IF;
    IF sOrderId = '0' THEN
        SELECT coalesce(max(iOrderId), 0) + 1 INTO iOrder FROM tOrdersArchive;
        dQuantity := CASE WHEN fNumber(sPositionSize) > 0 THEN fNumber(sPositionSize)
                          ELSE floor(fNumber(sLotValueDollarsTarget) / dPrice) END;
    ELSE
        SELECT o.iOrderId, o.dQuantity INTO iOrder, dQuantity FROM tOrdersArchive o WHERE o.iOrderId::text = sOrderId;
        IF iOrder IS NULL THEN
            sReturnValueToReturn := 'Order unknown: ' || coalesce(sOrderId, '');
            RETURN;
        END IF;
    END IF;
    dLimit := round((dPrice * dFraction)::numeric, 2);

    sNextValidOrderIdentifier := iOrder;
    sOrderQuantity := dQuantity;
    sOrderLimitPrice := dLimit;
    sReturnValueToReturn := '0';
    IF coalesce(dQuantity, 0) < 1 OR dLimit <= 0 THEN
        RETURN;
    END IF;
    sPermissionToPlaceOrder := 'yes';
    INSERT INTO tOrdersArchive (iOrderId, iEpisodeId, iInstrumentId, sSymbolName, sSecTypeName, sExchangeName,
                                sOrdersAction, sOrderType, dQuantity, dLimitPrice, sTradingPhase, sStatus, tUpdatedUtc)
    VALUES (iOrder, fNumber(sEpisodeId), fNumber(sInstrumentId), sSymbolName, sSecTypeName, sExchangeName,
            sOrdersActionOutput, sOrderType, dQuantity, dLimit, sTradingPhase, 'PendingSubmit', now() AT TIME ZONE 'utc')
    ON CONFLICT (iOrderId) DO UPDATE SET dLimitPrice = EXCLUDED.dLimitPrice, sTradingPhase = EXCLUDED.sTradingPhase,
                                         tUpdatedUtc = EXCLUDED.tUpdatedUtc;
END $$;

CREATE OR REPLACE FUNCTION pSharesOrdersGet(sWhichOrders text DEFAULT NULL, OUT sReturnValueToReturn text, OUT sOrdersCsv text)
LANGUAGE plpgsql AS $$
BEGIN
    sReturnValueToReturn := '0';
    IF sWhichOrders = 'UnFilledPartialFilled' THEN
        SELECT coalesce(string_agg(iOrderId::text, ',' ORDER BY iOrderId), '') INTO sOrdersCsv
        FROM tOrdersArchive WHERE sStatus NOT IN ('Filled', 'Cancelled', 'Inactive');
    ELSIF sWhichOrders = 'PartialFilledFullyFilled' THEN
        SELECT coalesce(string_agg(iFirst::text, ',' ORDER BY iFirst), '') INTO sOrdersCsv
        FROM (SELECT min(iOrderId) AS iFirst FROM tOrdersArchive
              WHERE dFilled > 0 AND fNetPosition(iEpisodeId, iInstrumentId) <> 0
              GROUP BY iEpisodeId, iInstrumentId) f;
    ELSE
        sOrdersCsv := '';
        sReturnValueToReturn := 'Orders selection unknown: ' || coalesce(sWhichOrders, '');
    END IF;
END $$;

CREATE OR REPLACE FUNCTION pSharesPositionOpenDetailsGet(
    sOrderId text DEFAULT NULL, OUT sReturnValueToReturn text, OUT sInstrumentId text, OUT sEpisodeId text,
    OUT sLongOrShort text, OUT sPriceFieldId text, OUT sPositionSize text, OUT sPositionsOpenNumber text)
LANGUAGE plpgsql AS $$
DECLARE
    o tOrdersArchive;
    dNet double precision;
BEGIN
    IF sOrderId = 'All' THEN
        SELECT count(DISTINCT iInstrumentId) INTO sPositionsOpenNumber FROM tOrdersArchive
        WHERE iEpisodeId = (SELECT max(iEpisodeId) FROM tEpisodes) AND fNetPosition(iEpisodeId, iInstrumentId) <> 0;
        sReturnValueToReturn := '0';
        RETURN;
    END IF;
    SELECT * INTO o FROM tOrdersArchive WHERE iOrderId::text = sOrderId;
    IF NOT FOUND THEN
        sPositionsOpenNumber := '0';
        sReturnValueToReturn := 'Order unknown: ' || coalesce(sOrderId, '');
        RETURN;
    END IF;
    dNet := fNetPosition(o.iEpisodeId, o.iInstrumentId);
    sInstrumentId := o.iInstrumentId;
    sEpisodeId := o.iEpisodeId;
    SELECT iPriceFieldId INTO sPriceFieldId FROM tEpisodes WHERE iEpisodeId = o.iEpisodeId;
    sLongOrShort := CASE WHEN dNet > 0 THEN 'Long' WHEN dNet < 0 THEN 'Short' ELSE 'Flat' END;
    sPositionSize := abs(dNet);
    sPositionsOpenNumber := CASE WHEN dNet <> 0 THEN '1' ELSE '0' END;
    sReturnValueToReturn := '0';
END $$;

CREATE OR REPLACE FUNCTION pEarsOrders(
    ctCsUtc timestamp DEFAULT NULL, csMe text DEFAULT NULL, ciOrderId integer DEFAULT NULL, csStatus text DEFAULT NULL,
    cdFilled double precision DEFAULT NULL, cdRemaining double precision DEFAULT NULL,
    cdAvgFillPrice double precision DEFAULT NULL, ciPermOrderId integer DEFAULT NULL, ciParentId integer DEFAULT NULL,
    cdLastFillPrice double precision DEFAULT NULL, ciClientId integer DEFAULT NULL,
    csContractSymbol text DEFAULT NULL, csContractSecurityType text DEFAULT NULL, csContractExchange text DEFAULT NULL,
    csContractAction text DEFAULT NULL, csOrderOrderType text DEFAULT NULL, ciOrderTotalQuantity double precision DEFAULT NULL,
    csContractCurrency text DEFAULT NULL, csReqId text DEFAULT NULL, csExecutionExecId text DEFAULT NULL,
    ciExecutionSharesNumber double precision DEFAULT NULL, cdCommission double precision DEFAULT NULL,
    csRealizedPNL text DEFAULT NULL, OUT sReturnValueToReturn text)
LANGUAGE plpgsql AS $$
BEGIN
    sReturnValueToReturn := '0';
    IF csMe = 'OrderStatus' THEN
        UPDATE tOrdersArchive SET sStatus = csStatus, dFilled = cdFilled, dRemaining = cdRemaining,
               dAvgFillPrice = cdAvgFillPrice, dLastFillPrice = cdLastFillPrice, iPermId = ciPermOrderId,
               iParentId = ciParentId, iClientId = ciClientId, tUpdatedUtc = ctCsUtc
        WHERE iOrderId = ciOrderId;
        IF NOT FOUND THEN sReturnValueToReturn := 'Order unknown: ' || coalesce(ciOrderId::text, ''); END IF;
    ELSIF csMe = 'OpenOrder' THEN
        INSERT INTO tOrdersArchive (iOrderId, sSymbolName, sSecTypeName, sExchangeName, sOrdersAction, sOrderType, dQuantity, sStatus, tUpdatedUtc)
        VALUES (ciOrderId, csContractSymbol, csContractSecurityType, csContractExchange, csContractAction, csOrderOrderType,
                ciOrderTotalQuantity, csStatus, ctCsUtc)
        ON CONFLICT (iOrderId) DO UPDATE SET sStatus = EXCLUDED.sStatus, tUpdatedUtc = EXCLUDED.tUpdatedUtc;
    ELSIF csMe = 'ExecDetails' THEN
        INSERT INTO tExecutions (sExecId, iOrderId, sSymbolName, sSecTypeName, sCurrencyName, sReqId, dShares, tArrivalUtc)
        VALUES (csExecutionExecId, ciOrderId, csContractSymbol, csContractSecurityType, csContractCurrency, csReqId,
                ciExecutionSharesNumber, ctCsUtc)
        ON CONFLICT (sExecId) DO NOTHING;
    ELSIF csMe = 'CommissionReport' THEN
        UPDATE tExecutions SET dCommission = cdCommission, sRealizedPNL = csRealizedPNL WHERE sExecId = csExecutionExecId;
        IF NOT FOUND THEN sReturnValueToReturn := 'Execution unknown: ' || coalesce(csExecutionExecId, ''); END IF;
    ELSE
        sReturnValueToReturn := 'Message unknown: ' || coalesce(csMe, '');
    END IF;
END $$;
