-- Stand-in for the app's care server (which can't be had): sample incidents (Care Notes -> Incidents,
-- shown once Import Settings has switched incidents on) and an e-mail rule for them.

-- Beech Wing's lead is an interested party: new incidents and their follow-ups there are mailed to her.
INSERT INTO template_60029 (DOC_ID, AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) VALUES
    (2, '2', 'Incident Sheet', 'Beech Wing', 'beech.lead@maplehouse.example');

-- Ann Smith: two open incidents and one signed one (signed incidents leave the list); Bill Brown: one.
INSERT INTO template_60090 (DOC_ID, spIncidentRefId, spIncidentClient, spIncidentLoggedTime, spIncidentEventsDescription,
    spIncidentDate, spIncidentReportingStaff, spIncidentLocation, spIncidentNameOfService, spIncidentDuration,
    spIncidentNoofStaff, spIncidentAntecedentDetails, spIncidentDeescalationDetails, spIncidentTriggerAgreedPractice,
    spIncidentInjuryCaused, spIncidentInjuryDueToStaff, spIncidentAccidentBookCompleted, spIncidentPhysicalIntervention,
    spIncidentNonPBMProcedure, spIncidentRestriction, spIncidentRestrictionFutureAvoidance, spIncidentMedicationError,
    spIncidentMedicationPRN, spIncidentOnCallInformed, spIncidentOnCallStaff, spIncidentManagerInformed,
    spIncidentManagerStaff, spIncidentOtherPeopleInformed, spIncidentSeclusion) VALUES
    (1, 1, 'Ann Smith', '2026-11-02 15:00:00', 'Ann left the building during lunch', '2026-11-02 14:15', 'Patel, Sam',
     'Garden', 'Beech Wing', 'Over 15 minutes', '2', 'Door left open', 'Walked back with her', 'No',
     '0', '0', '0', '0', '0', '0', 'Alarm on the garden door', '0', '0', '0', '', '0', '', '0', '0'),
    (2, 1, 'Ann Smith', '2026-11-20 09:30:00', 'Ann shouted at another resident', '2026-11-20 08:45', 'Evans, Mary',
     'Dining Room', 'Beech Wing', 'Under 5 minutes', '1', 'Seat taken', 'Offered another seat', 'No',
     '1', '0', '1', '0', '0', '0', 'Keep her usual seat free', '0', '1', '1', 'Hughes, Tom', '1', 'Jones, Carol', '1', '0'),
    (3, 1, 'Ann Smith', '2026-10-05 19:30:00', 'Ann refused her evening meal', '2026-10-05 19:00', 'Jones, Carol',
     'Dining Room', 'Beech Wing', 'Under 5 minutes', '1', 'Noise', 'Quiet room', 'No',
     '0', '0', '0', '0', '0', '0', 'Quieter meal times', '0', '0', '0', '', '0', '', '0', '0'),
    (4, 2, 'Bill Brown', '2026-11-25 11:00:00', 'Bill threw a cup', '2026-11-25 10:40', 'Patel, Sam',
     'Lounge', 'Oak Wing', 'Under 5 minutes', '1', 'Denied request', 'Distraction', 'No',
     '0', '0', '0', '0', '0', '0', 'Offer choices earlier', '0', '0', '0', '', '0', '', '0', '0');
INSERT INTO template_60091 (DOC_ID, WitnessesRefId, WitnessesNameId) VALUES (1, 4, 2);
INSERT INTO template_60093 (DOC_ID, IncidentTypeRefId, IncidentTypeNameId) VALUES (1, 1, 1), (2, 4, 2), (3, 4, 3), (4, 2, 4);
INSERT INTO template_60104 (DOC_ID, AutismSpecificFactorXRefRefId, AutismSpecificFactorXRefNameId) VALUES (1, 1, 1), (2, 2, 2), (3, 3, 3), (4, 1, 4);
INSERT INTO template_60105 (DOC_ID, TriggerAntecedentXRefRefId, TriggerAntecedentXRefNameId) VALUES (1, 1, 1), (2, 3, 2), (3, 2, 3), (4, 1, 4);
INSERT INTO template_60106 (DOC_ID, DeescalationTechniquesXRefRefId, DeescalationTechniquesXRefNameId) VALUES (1, 1, 1), (2, 3, 2), (3, 1, 3), (4, 2, 4);
INSERT INTO template_60094 (DOC_ID, IncidentClientsInjuredRefId, IncidentClientsInjuredNameId) VALUES (1, 1, 2);
INSERT INTO template_60118 (DOC_ID, IncidentInformXRefRefId, IncidentInformXRefNameId) VALUES (1, 2, 2);
INSERT INTO template_60116 (DOC_ID, WitnessCommentsDate, WitnessCommentsStaffName, WitnessCommentsComments, WitnessCommentsRefId) VALUES
    (1, '2026-11-20 10:00', 'Hughes, Tom', 'Ann calmed down quickly', 2);
INSERT INTO template_60109 (DOC_ID, IncidentFollowUpDate, IncidentFollowUpEmployee, IncidentFollowUpStaffGrade, IncidentFollowUpAdviceGiven, IncidentFollowUpAction, IncidentFollowUpRefId) VALUES
    (1, '2026-11-21 09:00', 'Jones, Carol', 'Registered Manager', 'Talk to Ann about seating', 'Seating plan', 2);
INSERT INTO template_60111 (DOC_ID, NotificationSigningDate, NotificationSigningStaffName, NotificationSigningStaffGrade, NotificationSigningRefId) VALUES
    (1, '2026-10-06 09:00', 'Jones, Carol', 'Registered Manager', 3);
INSERT INTO template_60115 (DOC_ID, StatutoryNotificationsSigningXRefRefId, StatutoryNotificationsSigningXRefNameId) VALUES (1, 1, 1);
