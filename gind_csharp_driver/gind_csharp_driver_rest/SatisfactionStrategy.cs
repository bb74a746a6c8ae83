/*
 * Describes a satisfaction-based process deduction strategy: a fixed name, a generator instance
 * naming the server-side deduction class and domain, and one input property carrying the ordered
 * objectives. The objectives are reduced to id, type and name and serialized as a JSON array
 * string, keeping their given order.
 */
using obtaza;
using gind_csharp_utils;
 
using Newtonsoft.Json.Linq;

namespace gind_csharp_driver_rest {
    public class SatisfactionStrategy : ProcessStrategy
    {
        public fr_ixvitor_gind_model.node[] objectives_order { get; }


        public SatisfactionStrategy(fr_ixvitor_gind_model.node[] objectives_order)
        {
            this.objectives_order = objectives_order;
        }

        public string getName()
        {
            return "Satisfaction Strategy Process Deduction";
        }

        public fr_ixvitor_gind_model.processGeneratorInstance getProcessGeneratorInstance()
        {
            return new fr_ixvitor_gind_model.processGeneratorInstance()
            {
                name = this.getName(), //Request from user or default value
                @class = "fr.ixvitor.gind.workflow.deduction.SatisfactionStrategyDeduction", // default value
                favorite_domains = "collaborative" // hard coded for the moment
            };
        }

        public fr_ixvitor_gind_model.property[] getSpecificInputs()
        {
            // Returns a single property named objectivesOrder whose value is JSON array text; with
            // two objectives, it holds two node objects in that order, each with one name
            // property. objectives_order must not be null.
            fr_ixvitor_gind_model.property[] properties = new fr_ixvitor_gind_model.property[1];

            //objectivesOrder
            JArray objectivesOrderArray = new JArray();
            foreach (fr_ixvitor_gind_model.node objectiveModel in objectives_order)
            {
                fr_ixvitor_gind_model.node objective = new fr_ixvitor_gind_model.node();
                objective.id = objectiveModel.id;
                objective.type = objectiveModel.type;
                // Only the name property is copied; the objective's other properties are left out.
                objective.property = new fr_ixvitor_gind_model.property[] { new fr_ixvitor_gind_model.property() { name = "name", value = PropertyUtil.findPropertyByName("name", objectiveModel.property, true).value } };
                JObject jobjective = JObject.Parse(JSONMarshaller.marshall<fr_ixvitor_gind_model.node>(objective));
                objectivesOrderArray.Add(jobjective);
            }
            fr_ixvitor_gind_model.property objectivesOrderProperty = new fr_ixvitor_gind_model.property()
            {
                name = "objectivesOrder",
                value = objectivesOrderArray.ToString()
            };
            properties[0] = objectivesOrderProperty;

            return properties;
        }
    }
}
