/*
 * Exercises AuditBusinessLogic's approval workflow on rows that each test adds through the rows
 * helper: approval buttons, step lists, document-list states and single queries. Each test builds
 * its own data with Person, Dept, Step and Approve, whose ids all start with the test's unit code
 * dc. It then calls a logic method and checks a Button's caption, enabled state and attributes,
 * the JSON-like text left in two HiddenFields, or a returned table or value. Steps are keyed by
 * their order in stepIds and stepNames, so Step must run for an order before Approve, Granted or
 * Denied use that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using GARTALIN;
using Xunit;

namespace Tests
{
    /// <summary>The approval workflow on rows each test makes: buttons, step lists, states, queries.</summary>
    public class AuditTests : IDisposable
    {
        /// <summary>
        /// The audit range used by the process row, every approval record and every call; buttons
        /// report it back as the range attribute "10".
        /// </summary>
        private const int Range = 10;
        private readonly Rows rows = new Rows();
        /// <summary>
        /// dc begins every id the test builds (see Id) and is the unit that all its steps, records
        /// and calls use.
        /// </summary>
        private readonly string dc = "D" + Rows.Key();
        private readonly int process = Rows.Key();
        /// <summary>
        /// Set in the constructor, because a C# field initializer cannot read another instance
        /// field such as dc.
        /// </summary>
        private readonly string doc;
        private readonly AuditBusinessLogic logic = Rows.Logic();
        /// <summary>
        /// Both maps are filled by Step for each step order; Approve reads the id, and Granted and
        /// Denied read the id and the name.
        /// </summary>
        private readonly Dictionary<int, int> stepIds = new Dictionary<int, int>();
        private readonly Dictionary<int, string> stepNames = new Dictionary<int, string>();

        public AuditTests()
        {
            doc = "B" + dc;
            // Ties the process id to unit dc and the range; a unit with no such row has no
            // process, as ApprovalButtonWithoutAProcessKeepsItsCaption shows with "no unit".
            rows.Add("AUDITPROCESSSET", new { id = process, account_units = dc, auditrange = Range });
        }

        public void Dispose()
        {
            rows.Dispose();
        }

        /// <summary>Ids of people and departments are the test's own.</summary>
        private string Id(string keys)
        {
            // Id("a;e") gives dc + "a;" + dc + "e". Id("") gives dc alone, which is the start of
            // every other id, so tests use it as an id that lies inside the listed ones.
            return string.Join(";", keys.Split(';').Select(k => dc + k));
        }

        private void Person(string key, string name, string dept = null)
        {
            // A null dept is left null here, because Id would throw on null when it calls Split.
            rows.Add("U_RS_BASICINFO", new { man_id = Id(key), name, department_code = dept == null ? null : Id(dept), dc_id = dc });
        }

        private void Dept(string code, string parent)
        {
            // A null parent marks a top department, such as T in LeaderFlow.
            rows.Add("U_RS_DEPARTMENT", new { department_code = Id(code), dept_classno = parent == null ? null : Id(parent) });
        }

        private void Step(int order, string name, string men, int isusing = 1, int isshbm = 0, string flowrole = null, string deputies = null)
        {
            // Each call takes a new key and overwrites the entry for its order, so running a flow
            // twice would leave the first rows' step ids unreachable; Documents guards against
            // this.
            stepIds[order] = Rows.Key();
            stepNames[order] = name;
            // The defaults are isusing 1 and isshbm 0; null deputies leaves d_audititemman null,
            // so only the step's main approvers are listed.
            rows.Add("AUDITITEM", new
            {
                id = stepIds[order], audittype = process, account_units = dc, itemorder = order, itemname = name,
                audititemman = Id(men), d_audititemman = deputies == null ? null : Id(deputies), isusing, isshbm, flowrole
            });
        }

        private void Approve(int order, string reviewer, string barcode = null)
        {
            // The barcode defaults to the test's doc. The step id comes from stepIds, so the order
            // needs a Step first or the lookup throws KeyNotFoundException.
            rows.Add("AUDITRECORD", new { barcode = barcode ?? doc, itemid = stepIds[order], itemorder = order, auditrange = Range, account_nuits = dc, reviewer = Id(reviewer), states = 1 });
        }

        /// <summary>Steps 1 a, 2 b (deputy d), 3 unused, 4 c.</summary>
        private void PlainFlow()
        {
            Person("a", "An");
            Person("b", "Bai");
            Person("c", "Chen");
            Person("d", "Du");
            Step(1, "科室审核", "a");
            Step(2, "部门审核", "b", deputies: "d");
            // Step 3 is out of use (isusing 0) although it lists a, so after steps 1 and 2 the
            // button moves on to step 4, and step lists leave 3 out.
            Step(3, "停用", "a", isusing: 0);
            Step(4, "厂长审批", "c");
        }

        /// <summary>
        /// Departments T above M above L; applicant m in L. Step 1 goes to the applicant's leaders
        /// (a in M, e in T), step 2 to the factory leader: the approver of M, the department above L.
        /// </summary>
        private void LeaderFlow()
        {
            Dept("T", null);
            Dept("M", "T");
            Dept("L", "M");
            Person("m", "Ma", "L");
            Person("a", "An", "M");
            Person("e", "Er", "T");
            Person("c", "Chen", "T");
            Person("f", "Fan", "T");
            // Step 1 lists a and e with isshbm 1, and step 2 lists c and f with isshbm 2; each
            // flowrole matches the flowrole of an AUDITSHR row.
            Step(1, "主管审核", "a;e", isshbm: 1, flowrole: "主管");
            Step(2, "厂领导审批", "c;f", isshbm: 2, flowrole: "厂领导审批");
            // By department: M's factory-leader approver is c, so f, though listed for step 2, is
            // refused in the Travel and KQApply checks.
            rows.Add("AUDITSHR", new { flowrole = "厂领导审批", department_code = Id("M"), shr = Id("c") });
        }

        private void Delegate(string to)
        {
            // By person: for applicant m and role 主管, step 1 goes to `to`, which may hold several
            // ids, as in "f;e".
            rows.Add("AUDITSHR", new { flowrole = "主管", man_id = Id("m"), shr = Id(to) });
        }

        private static Button Press(Action<Button> audit)
        {
            // The caption starts as 审核, which a button keeps when the unit has no process.
            var button = new Button { Text = "审核" };
            audit(button);
            return button;
        }

        private void Granted(Button button, int order)
        {
            // A granted button carries the step's name, is enabled, and holds that step's id in
            // itemid.
            Assert.Equal(stepNames[order], button.Text);
            Assert.True(button.Enabled);
            Assert.Equal(stepIds[order].ToString(), button.Attributes["itemid"]);
        }

        private void Denied(Button button, int order)
        {
            // A refused button reads "没有" + step name + "权限", is disabled, and has an empty
            // itemid.
            Assert.Equal("没有" + stepNames[order] + "权限", button.Text);
            Assert.False(button.Enabled);
            Assert.Equal("", button.Attributes["itemid"]);
        }

        private static void Finished(Button button)
        {
            Assert.Equal("审核已完成", button.Text);
            Assert.False(button.Enabled);
        }

        private Button Audits(string user)
        {
            // Audits passes no department; Travel, KQApply and Leader below also pass department L
            // and applicant m, which the department-based steps need.
            return Press(b => logic.Audits(Id(user), dc, doc, Range, "Apply", "title", b));
        }

        private Button Travel(string user)
        {
            return Press(b => logic.AuditsTravel(Id(user), dc, doc, Range, "Travel", "title", b, Id("L"), Id("m")));
        }

        private Button KQApply(string user)
        {
            return Press(b => logic.AuditsKQApply(Id(user), dc, doc, Range, "KQ", "title", b, Id("L"), Id("m")));
        }

        private Button Leader(string user, string type = "Apply")
        {
            return Press(b => logic.Audits(Id(user), dc, doc, Range, type, "title", b, Id("L"), Id("m")));
        }

        private static string[] Load(Action<HiddenField, HiddenField> load)
        {
            // Returns the step-list text first and the current-step text second.
            HiddenField list = new HiddenField(), current = new HiddenField();
            load(list, current);
            return new[] { list.Value, current.Value };
        }

        private static string List(params string[] steps)
        {
            // List("1|科室审核|An") gives [{StepNum:1,StepText:"科室审核",StepUser:"An" } ]. With no
            // arguments it gives "[ ]", the text expected for a unit without a process.
            return "[" + string.Join(",", steps.Select(s => s.Split('|')).Select(s => string.Format("{{StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\" }}", s[0], s[1], s[2]))) + " ]";
        }

        [Fact]
        public void ApprovalButtonOffersTheNextStepToItsApprovers()
        {
            PlainFlow();
            Approve(1, "a");
            var button = Audits("b");
            Granted(button, 2);
            // This overload appends "return false;" to onclick; the overload that takes a
            // connection string does not (see ConnectionStringAuditsChecksTheMainApproversOnly).
            Assert.Equal("return AssayAudit('title'); return false;", button.Attributes["onclick"]);
            Assert.Equal("10", button.Attributes["range"]);
            Assert.Equal(doc, button.Attributes["barcode"]);
            // The deputy d gets step 2 through d_audititemman. a, who approved step 1, is not
            // listed for step 2 and is refused.
            Granted(Audits("d"), 2);
            Denied(Audits("a"), 2);
        }

        [Fact]
        public void ApprovalButtonSkipsUnusedStepsAndEndsWhenNoStepIsLeft()
        {
            PlainFlow();
            Approve(1, "a");
            Approve(2, "b");
            // Step 3 is out of use, so after step 2 the next step is 4.
            Granted(Audits("c"), 4);
            Approve(4, "c");
            Finished(Audits("c"));
        }

        [Fact]
        public void ApprovalButtonWithoutAProcessKeepsItsCaption()
        {
            // "no unit" has no process row, so the button keeps its caption and gets an empty
            // itemid.
            var button = Press(b => logic.Audits(Id("a"), "no unit", doc, Range, "Apply", "title", b));
            Assert.Equal("审核", button.Text);
            Assert.Equal("", button.Attributes["itemid"]);
        }

        [Fact]
        public void ConnectionStringAuditsChecksTheMainApproversOnly()
        {
            PlainFlow();
            Approve(1, "a");
            var button = Press(b => logic.Audits(Rows.OraConn, Id("b"), dc, doc, Range, "Apply", "title", b));
            Granted(button, 2);
            Assert.Equal("return AssayAudit('title');", button.Attributes["onclick"]);
            // Unlike the overload without a connection string, this one refuses the deputy d.
            Denied(Press(b => logic.Audits(Rows.OraConn, Id("d"), dc, doc, Range, "Apply", "title", b)), 2);
            // An id that is only part of a listed approver's id is not that approver.
            Denied(Press(b => logic.Audits(Rows.OraConn, Id(""), dc, doc, Range, "Apply", "title", b)), 2);
            Approve(2, "b");
            Approve(4, "c");
            Finished(Press(b => logic.Audits(Rows.OraConn, Id("c"), dc, doc, Range, "Apply", "title", b)));
        }

        [Fact]
        public void HiddenFieldAuditsFillsTheButtonAndTheWholeStepList()
        {
            PlainFlow();
            Approve(1, "a");
            HiddenField list = new HiddenField(), current = new HiddenField();
            Granted(Press(b => logic.Audits(Id("b"), dc, doc, Range, "Apply", "title", b, list, current)), 2);
            // The list leaves out the unused step 3. current holds "1", the order of the last
            // approved step.
            Assert.Equal(List("1|科室审核|An", "2|部门审核|Bai", "4|厂长审批|Chen"), list.Value);
            Assert.Equal("1", current.Value);
            // The same fields are passed again; d and the bare unit id dc are refused here as
            // well.
            Denied(Press(b => logic.Audits(Id("d"), dc, doc, Range, "Apply", "title", b, list, current)), 2);
            Denied(Press(b => logic.Audits(Id(""), dc, doc, Range, "Apply", "title", b, list, current)), 2);
        }

        [Fact]
        public void StepListNamesTheApproverOfApprovedStepsAndTheCandidatesOfTheOthers()
        {
            PlainFlow();
            // With nothing approved, each step names its listed approvers and the current step is
            // "0".
            Assert.Equal(new[] { List("1|科室审核|An", "2|部门审核|Bai", "4|厂长审批|Chen"), "0" }, Load((l, c) => logic.AuditsSteps(dc, doc, Range, l, c)));
            Approve(1, "c");
            Approve(2, "a");
            // Approved steps now name who approved them: Chen for step 1 though a was listed, and
            // An for step 2. Step 4 still names its candidate, and the current step is "2".
            Assert.Equal(new[] { List("1|科室审核|Chen", "2|部门审核|An", "4|厂长审批|Chen"), "2" }, Load((l, c) => logic.AuditsSteps(dc, doc, Range, l, c)));
            // A unit without a process gives the empty list "[ ]" and current "0".
            Assert.Equal(new[] { "[ ]", "0" }, Load((l, c) => logic.AuditsSteps("no unit", doc, Range, l, c)));
        }

        [Fact]
        public void DepartmentStepWalksUpFromTheApplicantsDepartment()
        {
            LeaderFlow();
            // For the department step, a (in M, above L) and e (in T, above M) are both leaders of
            // applicant m.
            Granted(Travel("a"), 1);
            Granted(Travel("e"), 1);
            Granted(Leader("e"), 1);
            // c is in T but is not listed for step 1, so c is refused.
            Denied(Travel("c"), 1);
            Granted(KQApply("a"), 1);
            // The nearest department with a listed approver (M, with a) keeps the step to them.
            Denied(KQApply("e"), 1);
        }

        [Fact]
        public void ADesignatedApproverTakesTheDepartmentStep()
        {
            LeaderFlow();
            Delegate("e");
            // With e designated for m, e takes step 1 and a, the nearest department's approver, is
            // refused.
            Granted(Travel("e"), 1);
            Denied(Travel("a"), 1);
            Granted(KQApply("e"), 1);
            Denied(Leader("a"), 1);
        }

        [Fact]
        public void ADesignatedApproverNamedAmongOthersTakesTheDepartmentStep()
        {
            LeaderFlow();
            Delegate("f;e");
            // Delegate("f;e") stores dc + "f;" + dc + "e", and e is still found among the ids.
            Granted(Travel("e"), 1);
            Granted(Leader("e"), 1);
            Granted(KQApply("e"), 1);
            Denied(Travel("a"), 1);
        }

        [Fact]
        public void FactoryLeaderStepGoesToTheApproverAboveTheApplicantsDepartment()
        {
            LeaderFlow();
            Approve(1, "a");
            // After step 1, c gets step 2 through the AUDITSHR row for M; f, though listed, is
            // refused in the Travel and KQApply checks.
            Granted(Travel("c"), 2);
            Denied(Travel("f"), 2);
            Granted(KQApply("c"), 2);
            Denied(KQApply("f"), 2);
            // Audits with a department takes any listed approver who is a known person.
            Granted(Leader("f"), 2);
        }

        private void MeetingRoom(string approver)
        {
            string room = "R" + dc;
            // The document's ConferenceHysmc entry names the room, and the room's U_BASEINFO row,
            // under unit "ZH" rather than dc, names its approver.
            rows.Add("PUB_LISTDATA", new { listid = doc, basicdatacode = "ConferenceHysmc", datavalue = room })
                .Add("U_BASEINFO", new { moduletype = "Set_MeetRoom", account_units = "ZH", moduleid = room, modulename = "Room", shr = Id(approver) });
        }

        [Fact]
        public void MeetingStepGoesToTheRoomsApprover()
        {
            LeaderFlow();
            MeetingRoom("f");
            Approve(1, "a");
            // For ApplyConference, step 2 goes to the room's approver f instead of the factory
            // leader c.
            Granted(Leader("f", "ApplyConference"), 2);
            Denied(Leader("c", "ApplyConference"), 2);
            // With "0", GetMeetSHR gives the approver's name only when the given user is that
            // approver; with "1" it gives the name for any user; for an unknown document it gives
            // "".
            Assert.Equal("Fan", logic.GetMeetSHR(doc, Id("f"), "0"));
            Assert.Equal("", logic.GetMeetSHR(doc, Id("c"), "0"));
            Assert.Equal("Fan", logic.GetMeetSHR(doc, Id("c"), "1"));
            Assert.Equal("", logic.GetMeetSHR("no meeting", Id("f"), "1"));
            // Step 2 of the meeting list names the room's approver Fan, not c, the id passed in.
            Assert.Equal(List("1|主管审核|An", "2|厂领导审批|Fan"), Load((l, c) => logic.AuditsStepsMeet(dc, doc, Range, l, c, Id("L"), Id("c"), Id("m")))[0]);
        }

        [Fact]
        public void LeaderStepListsNameTheDepartmentsApproversOrTheDesignatedOne()
        {
            LeaderFlow();
            // Audits-style step lists name every listed approver of step 2, while the KQ and
            // Travel lists name only M's approver Chen.
            Assert.Equal(List("1|主管审核|An", "2|厂领导审批|Chen,Fan"), Load((l, c) => logic.AuditsSteps(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
            Assert.Equal(List("1|主管审核|An", "2|厂领导审批|Chen"), Load((l, c) => logic.AuditsStepsByKQ(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
            Assert.Equal(List("1|主管审核|An", "2|厂领导审批|Chen"), Load((l, c) => logic.AuditsStepsByTravel(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
            Delegate("e");
            // After Delegate("e"), step 1 names the designated Er in all three lists.
            Assert.Equal(List("1|主管审核|Er", "2|厂领导审批|Chen,Fan"), Load((l, c) => logic.AuditsSteps(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
            Assert.Equal(List("1|主管审核|Er", "2|厂领导审批|Chen"), Load((l, c) => logic.AuditsStepsByKQ(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
            Assert.Equal(List("1|主管审核|Er", "2|厂领导审批|Chen"), Load((l, c) => logic.AuditsStepsByTravel(dc, doc, Range, l, c, Id("L"), Id("m")))[0]);
        }

        /// <summary>Steps 1 to 3 of the organisation flows, each with its own check.</summary>
        private void OrganisationFlow(int isshbm)
        {
            // T is the top department above L. a is in L, b and c are in T, and all three steps
            // list a and b.
            Dept("T", null);
            Dept("L", "T");
            Person("a", "An", "L");
            Person("b", "Bai", "T");
            Person("c", "Chen", "T");
            Step(1, "支部审核", "a;b", isshbm: isshbm, flowrole: "支部");
            Step(2, "工会审核", "a;b", isshbm: isshbm, flowrole: "工会");
            Step(3, "党委审核", "a;b", isshbm: isshbm, flowrole: "党委");
            // Organisation G's post numbered 1004 is held by b, and P's post numbered 23001 is
            // held by a.
            rows.Add("UN_GHZW_VALUE", new { dzzid = Id("G"), dnzwid = "1004", nameid = Id("b"), name = "Bai" })
                .Add("DJGL_DNZW_VALUE", new { dzzid = Id("P"), dnzwid = "23001", nameid = Id("a"), name = "An" });
        }

        private Button Pypx(string user)
        {
            return Press(b => logic.AuditsGHPYPX(Id(user), dc, doc, Range, "PYPX", "title", b, Id("L"), Id("G"), Id("P"), Id("m")));
        }

        private Button Dzz(string user)
        {
            return Press(b => logic.ConfigureAuditButtonWithDzzCheck(Id(user), dc, doc, Range, "DZZ", "title", b, Id("L"), Id("G"), Id("P"), Id("m")));
        }

        [Fact]
        public void TrainingStepsCheckTheDepartmentThenEachOrganisationsPost()
        {
            OrganisationFlow(1);
            // Step 1 goes to a, L's listed approver. Step 2 goes to b, the post holder in G, and
            // step 3 to a, the post holder in P.
            Granted(Pypx("a"), 1);
            Denied(Pypx("b"), 1);
            Approve(1, "a");
            Granted(Pypx("b"), 2);
            Denied(Pypx("a"), 2);
            Approve(2, "b");
            Granted(Pypx("a"), 3);
            Denied(Pypx("b"), 3);
            // The barcode "new" has no records, so each step names its candidate: An, Bai, An.
            Assert.Equal(List("1|支部审核|An", "2|工会审核|Bai", "3|党委审核|An"),
                Load((l, c) => logic.AuditsStepsByPYPX(dc, "new", Range, l, c, Id("L"), Id("G"), Id("P"), Id("m")))[0]);
        }

        [Fact]
        public void TrainingDepartmentStepGoesToEveryListedApproverOfTheDepartment()
        {
            Dept("L", null);
            Person("a", "An", "L");
            Person("c", "Cai", "L");
            Step(1, "支部审核", "a;c", isshbm: 1, flowrole: "支部");
            // Both a and c are listed and both are in L, so both may take step 1.
            Granted(Pypx("a"), 1);
            Granted(Pypx("c"), 1);
        }

        [Fact]
        public void PartyStepsGoToThePostHolderOrToTheListedApprovers()
        {
            OrganisationFlow(1);
            Granted(Dzz("a"), 1);
            Denied(Dzz("b"), 1);
            // The post holder is matched by the whole id: a holds no post of the organisation whose holder is ab.
            rows.Add("DJGL_DNZW_VALUE", new { dzzid = Id("Q"), dnzwid = "23001", nameid = Id("ab"), name = "Ab" });
            // Id("ab") begins with Id("a"), yet a is refused for organisation Q, whose holder is
            // ab.
            Denied(Press(b => logic.ConfigureAuditButtonWithDzzCheck(Id("a"), dc, doc, Range, "DZZ", "title", b, Id("L"), Id("G"), Id("Q"), Id("m"))), 1);
            // The expected list names An for all three steps.
            Assert.Equal(List("1|支部审核|An", "2|工会审核|An", "3|党委审核|An"),
                Load((l, c) => logic.LoadAuditStepsByPartyRecord(dc, doc, Range, l, c, Id("L"), Id("G"), Id("P"), Id("m")))[0]);
        }

        [Fact]
        public void PartyStepsOfTheSecondKindGoToEveryListedApprover()
        {
            OrganisationFlow(2);
            // With isshbm 2, listed b may take step 1, unlisted c is refused, and the bare unit id
            // is refused too.
            Granted(Dzz("b"), 1);
            Denied(Dzz("c"), 1);
            Denied(Dzz(""), 1);
            Assert.Equal(List("1|支部审核|An,Bai", "2|工会审核|An,Bai", "3|党委审核|An,Bai"),
                Load((l, c) => logic.LoadAuditStepsByPartyRecord(dc, doc, Range, l, c, Id("L"), Id("G"), Id("P"), Id("m")))[0]);
        }

        [Fact]
        public void TalentStepsGoToTheFlowRolesGroup()
        {
            OrganisationFlow(0);
            foreach (var member in new[] { "a", "b" })
            {
                // Full names from U_ACCOUNT are what the KNBF step list shows; the group names
                // match the flowroles 支部 and 工会.
                rows.Add("U_ACCOUNT", new { account_name = Id(member), account_fullusername = "Full " + member })
                    .Add("U_ACCOUNT_GROUP", new { account_name = Id(member), account_units = dc, group_name = "支部" })
                    .Add("U_ACCOUNT_GROUP", new { account_name = Id(member), account_units = dc, group_name = "工会" });
            }
            Func<string, Button> knbf = user => Press(b => logic.AuditsGHKNBF(Id(user), dc, doc, Range, "KNBF", "title", b, Id("G")));
            // Although a and b are both in group 支部, only b is granted step 1.
            Granted(knbf("b"), 1);
            Denied(knbf("a"), 1);
            Approve(1, "b");
            Granted(knbf("a"), 2);
            // The bare unit id dc is added to group 工会 and is still refused.
            rows.Add("U_ACCOUNT_GROUP", new { account_name = Id(""), account_units = dc, group_name = "工会" });
            Denied(knbf(""), 2);
            Approve(2, "a");
            // No one is in group 党委, so step 3 is refused to a, and the list shows no name for it.
            Denied(knbf("a"), 3);
            Assert.Equal(List("1|支部审核|Full b", "2|工会审核|Full a,Full b", "3|党委审核|"),
                Load((l, c) => logic.AuditsStepsByKNBF(dc, "new", Range, l, c, Id("G")))[0]);
        }

        [Fact]
        public void LoanStepsGoToListedApproversWhoAreKnownPeople()
        {
            OrganisationFlow(1);
            // Step 4 lists x, who has no person row, so the step list names only An and Bai.
            rows.Add("AUDITITEM", new { id = Rows.Key(), audittype = process, account_units = dc, itemorder = 4, itemname = "出纳", audititemman = Id("a;b;x"), isusing = 1, isshbm = 2 });
            // A step of neither kind names no one.
            rows.Add("AUDITITEM", new { id = Rows.Key(), audittype = process, account_units = dc, itemorder = 5, itemname = "归档", audititemman = Id("a"), isusing = 1, isshbm = 0 });
            // A person whose id is the bare unit id dc; lender("") is refused even so, since that
            // id is not listed.
            Person("", "Ding");
            Func<string, Button> lender = user => Press(b => logic.AuditsLender(Id(user), dc, doc, Range, "Loan", "title", b, Id("L"), Id("m")));
            Granted(lender("b"), 1);
            Denied(lender("c"), 1);
            Denied(lender(""), 1);
            // The first two characters of the department code pick the listed approvers' departments.
            Assert.Equal(List("1|支部审核|An,Bai", "2|工会审核|An,Bai", "3|党委审核|An,Bai", "4|出纳|An,Bai", "5|归档|"),
                Load((l, c) => logic.AuditsStepsLender(dc, doc, Range, l, c, Id("L"), Id("b")))[0]);
            // With department "zz", the isshbm 1 steps 1 to 3 name no one, while the isshbm 2 step
            // 4 still names An and Bai.
            Assert.Equal(List("1|支部审核|", "2|工会审核|", "3|党委审核|", "4|出纳|An,Bai", "5|归档|"),
                Load((l, c) => logic.AuditsStepsLender(dc, doc, Range, l, c, "zz", Id("b")))[0]);
        }

        /// <summary>Documents 0 (nothing approved), 1 (step 1), 2 (steps 1, 2), 4 (finished), X (an order with no step) and one row without a code.</summary>
        private DataTable Documents()
        {
            // Documents runs more than once in some tests; running PlainFlow again would add
            // another set of steps and people and replace the step ids.
            if (stepIds.Count == 0)
            {
                PlainFlow();
            }
            // A new suffix from Rows.Key on each call keeps these barcodes apart from those of
            // earlier calls in the same test.
            string set = doc + Rows.Key();
            Approve(1, "a", set + "1");
            Approve(1, "a", set + "2");
            Approve(2, "b", set + "2");
            Approve(4, "c", set + "4");
            // A record with no itemid and order 7, which no step has.
            rows.Add("AUDITRECORD", new { barcode = set + "X", itemorder = 7, auditrange = Range, account_nuits = dc, reviewer = Id("a"), states = 1 });
            var dt = new DataTable();
            dt.Columns.Add("code");
            dt.Columns.Add("state");
            dt.Columns.Add("todo");
            foreach (var d in new[] { "0", "1", "2", "4", "X" })
            {
                dt.Rows.Add(set + d);
            }
            // A row whose code is empty; States shows it as "::".
            dt.Rows.Add("");
            return dt;
        }

        private string States(DataTable dt)
        {
            return string.Join(" ", dt.Rows.Cast<DataRow>().Select(r => r["code"].ToString().Substring(Math.Max(0, r["code"].ToString().Length - 1)) + ":" + r["state"] + ":" + r["todo"]));
        }

        [Fact]
        public void ListStatesNameTheLastApprovedStepAndWhoseTurnItIs()
        {
            var dt = Documents();
            // For user b, document 1 is b's turn (待办). Documents 0 and 2 are in progress (在办), 4
            // is done (已办), X is unknown, and the empty row stays blank.
            Assert.Equal("0:未提交:在办 1:已科室审核:待办 2:已部门审核:在办 4:已厂长审批:已办 X:未知状态: ::", States(logic.AuditData(dt, Id("b"), dc, "code", Range, "state", "todo", "全部", "未提交")));
        }

        [Fact]
        public void ListStatesFilterToDoInProgressAndDone()
        {
            Func<string, string> filter = type => States(logic.AuditData(Documents(), Id("b"), dc, "code", Range, "state", "todo", type, "未提交"));
            Assert.Equal("1:已科室审核:待办", filter("待办"));
            Assert.Equal("0:未提交:在办 2:已部门审核:在办", filter("在办"));
            Assert.Equal("4:已厂长审批:已办", filter("已办"));
            // The bare unit id has no 待办 document, so every row is dropped, the empty one
            // included.
            Assert.Equal("", States(logic.AuditData(Documents(), Id(""), dc, "code", Range, "state", "todo", "待办", "未提交")));
            var none = new DataTable();
            // An empty table comes back as the very same instance.
            Assert.Same(none, logic.AuditData(none, Id("b"), dc, "code", Range, "state", "todo", "待办", "未提交"));
        }

        [Fact]
        public void ListStatesByTypeKeepTheRowsOfEachKind()
        {
            Func<string, string> states = type =>
            {
                var dt = Documents();
                logic.AuditData(ref dt, Rows.OraConn, Id("b"), dc, "code", Range, "state", type, "未提交");
                return States(dt);
            };
            Assert.Equal("0:未提交: 1:已科室审核: 2:已部门审核: 4:已厂长审批: X:未知状态: ::", states("0"));
            Assert.Equal("1:已科室审核: ::", states("1"));
            Assert.Equal("0:未提交: 2:已部门审核: ::", states("2"));
            // Type "3" keeps every row but shows X as the not-submitted text rather than 未知状态.
            Assert.Equal("0:未提交: 1:已科室审核: 2:已部门审核: 4:已厂长审批: X:未提交: ::", states("3"));
            var all = Documents();
            logic.AuditData(ref all, Id("b"), dc, "code", Range, "state", "0", "未提交");
            Assert.Equal("0:未提交: 1:已科室审核: 2:已部门审核: 4:已厂长审批: X:未知状态: ::", States(all));
            // Whose turn it is goes by whole ids.
            Func<bool, string, string> stranger = (withConnection, type) =>
            {
                var dt = Documents();
                if (withConnection)
                {
                    logic.AuditData(ref dt, Rows.OraConn, Id(""), dc, "code", Range, "state", type, "未提交");
                }
                else
                {
                    logic.AuditData(ref dt, Id(""), dc, "code", Range, "state", type, "未提交");
                }
                return States(dt);
            };
            // The bare unit id gets none of the documents: type "1" leaves only the empty row, and
            // type "2" keeps 0, 1, 2 and the empty row.
            Assert.Equal("::", stranger(true, "1"));
            Assert.Equal("::", stranger(false, "1"));
            Assert.Equal("0:未提交: 1:已科室审核: 2:已部门审核: ::", stranger(true, "2"));
            Assert.Equal("0:未提交: 1:已科室审核: 2:已部门审核: ::", stranger(false, "2"));
        }

        [Fact]
        public void AuditPowerTellsMayApproveMayNotOrFinished()
        {
            PlainFlow();
            Approve(1, "a");
            // AuditPower gives 1 when the user may approve the next step, 0 when not, and 2 when
            // every step is approved.
            Assert.Equal(1, logic.AuditPower(Id("b"), dc, doc, Range));
            Assert.Equal(0, logic.AuditPower(Rows.OraConn, Id("a"), dc, doc, Range));
            Assert.Equal(0, logic.AuditPower(Id("b"), "no unit", doc, Range));
            Assert.Equal(0, logic.AuditPower(Id(""), dc, doc, Range));
            Assert.Equal(0, logic.AuditPower(Rows.OraConn, Id(""), dc, doc, Range));
            Approve(2, "b");
            Approve(4, "c");
            Assert.Equal(2, logic.AuditPower(Rows.OraConn, Id("c"), dc, doc, Range));
        }

        [Fact]
        public void ApprovalQueriesReadStepsReviewersAndDepartments()
        {
            LeaderFlow();
            // AuditSHR gives the ids listed for the step of the given order; an order with no
            // step, or a unit with no process, gives an empty result.
            Assert.Equal(new[] { Id("c"), Id("f") }, logic.AuditSHR(2, dc, Range));
            Assert.Empty(logic.AuditSHR(9, dc, Range));
            Assert.Empty(logic.AuditSHR(2, "no unit", Range));
            Approve(2, "c");
            Approve(1, "a");
            // The records come back as a then c, although c's record was added first.
            Assert.Equal(new object[] { Id("a"), Id("c") }, logic.GetAuditBZ(doc, dc, Range).Rows.Cast<DataRow>().Select(r => r["shr"]));
            Assert.Equal(Id("T"), logic.GetFDepartment_Code(Id("L")));
            // A top department gives itself as its parent, and an unknown code gives "".
            Assert.Equal(Id("T"), logic.GetFDepartment_Code(Id("T")));
            Assert.Equal("", logic.GetFDepartment_Code("none"));
        }

        [Fact]
        public void UserPowerTellsGroupMembership()
        {
            rows.Add("U_ACCOUNT_GROUP", new { account_name = Id("a"), account_units = dc, group_name = "财务" });
            // The one-argument GetUserPower reads the user and the unit from logic.model.
            logic.model = new RHUserModel { MLogin_User_ID = Id("a"), MAccount_Units = dc };
            Assert.True(logic.GetUserPower("财务"));
            Assert.False(logic.GetUserPower("人事"));
            Assert.True(logic.GetUserPower("财务", Id("a"), dc));
            Assert.False(logic.GetUserPower("财务", Id("b"), dc));
        }

        [Fact]
        public void MessageInfoListsPermittedPeopleWithAPhoneNumber()
        {
            foreach (var p in new[] { new { key = "a", tell = "13800000000", use = 1, permissions = 31 }, new { key = "b", tell = " ", use = 1, permissions = 31 },
                new { key = "c", tell = "13900000000", use = 1, permissions = 15 }, new { key = "d", tell = "13700000000", use = 0, permissions = 31 } })
            {
                Person(p.key, p.key);
                rows.Add("HHW_YGDH", new { man_id = Id(p.key), p.tell, p.use })
                    .Add("U_SECOBJS", new { objectname = "Report" + dc, itemname = Id(p.key), p.permissions });
            }
            var dt = logic.GetMessageInfo(Rows.OraConn, "Report" + dc, dc);
            // Only a is listed: b's phone is blank, c has permissions 15 rather than 31, and d has
            // use 0.
            Assert.Equal(new object[] { Id("a") + ":13800000000" }, dt.Rows.Cast<DataRow>().Select(r => r["man_id"] + ":" + r["tell"]));
        }
    }
}
