-- The tests' own programmes and instruments (loaded again for each test run; rows already there stay).
INSERT INTO tInstruments (iInstrumentId, sSymbolName, dOrderPriceOpenOffsetFraction, dOrderPriceCloseOffsetFraction) VALUES
    (901, 'TFA', 1.01, 1.0),   -- its opening BUY reaches the ask; its closing SELL only once re-priced
    (902, 'TFB', 0.98, 1.0),   -- its opening BUY stays below the ask
    (903, 'TNA', 0.98, 1.0),
    (904, 'TNB', 0.98, 1.0),
    (911, 'TDA', 1.01, 0.99)
ON CONFLICT DO NOTHING;

INSERT INTO tProgrammes (sProgrammeName, sProgrammeArgumentAlpha, sProgrammeEnabledYesOrNo, sOrdersPlaceYesOrNo,
    iHoldTimeBeforeGettingPricesSeconds, iHoldTimeBeforeClosingOrdersSeconds, iHoldTimeBeforeClosingTradesSeconds,
    iPriceFieldId, sOrdersAction, dLotValueDollarsTarget, iOrderPriceChangeIntervalSeconds) VALUES
    ('TestFill', 'A', 'yes', 'yes', 0, 30, 2, 1, 'generate', 1000, 5),
    ('TestNoFill', 'A', 'yes', 'yes', 0, 6, 2, 1, 'generate', 1000, 5),
    ('TestOff', 'A', 'no', 'yes', 0, 6, 2, 1, 'generate', 1000, 5),
    ('TestRunning', 'A', 'yes', 'yes', 0, 6, 2, 1, 'generate', 1000, 5),
    ('TestDb', 'A', 'yes', 'yes', 0, 6, 2, 1, 'generate', 1000, 5)
ON CONFLICT DO NOTHING;

INSERT INTO tProgrammeInstruments VALUES
    ('TestFill', 'A', 1, 901), ('TestFill', 'A', 2, 902),
    ('TestNoFill', 'A', 1, 903), ('TestNoFill', 'A', 2, 904),
    ('TestOff', 'A', 1, 903), ('TestRunning', 'A', 1, 903),
    ('TestDb', 'A', 1, 911)
ON CONFLICT DO NOTHING;

-- TestRunning's last episode has not ended.
INSERT INTO tEpisodes (sProgrammeName, sProgrammeArgumentAlpha, iPriceFieldId)
SELECT 'TestRunning', 'A', 1 WHERE NOT EXISTS (SELECT FROM tEpisodes WHERE sProgrammeName = 'TestRunning');
